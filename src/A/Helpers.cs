/*
 * Small static adapters that each wrap one language operation so it can be called as a method. The
 * operations are reading an array's length, a hard cast, a null-returning as cast, allocating an
 * array, comparing with ==, joining strings, resetting a variable to its default, and fetching one
 * generic type's handle. No class has fields, and each exposes exactly one internal static method,
 * so they share no state and need no call order.
 */
using System;
using System.Collections.Generic;
namespace A {
    /// <summary>
    /// Returns the element count. A null array throws NullReferenceException, and an empty array
    /// gives 0.
    /// </summary>
    internal sealed class PbfArrayLength {
        internal static int Of(PBF[] items) {
            return items.Length;
        }
    }
    /// <summary>
    /// Allocates a zero-filled array. A length of 0 gives an empty array, and a negative length
    /// throws OverflowException.
    /// </summary>
    internal sealed class IntArrayFactory {
        internal static int[] Create(int length) {
            return new int[length];
        }
    }
    /// <summary>
    /// Reads the length of the nested SDF.DDF array type in the same way; a null array throws.
    /// </summary>
    internal sealed class SdfDdfArrayLength {
        internal static int Of(SDF.DDF[] items) {
            return items.Length;
        }
    }
    /// <summary>
    /// A hard cast: an object that is not an EMF throws InvalidCastException. EmfTryCast's as cast
    /// shows EMF is a reference type, so null passes through as null.
    /// </summary>
    internal sealed class EmfCast {
        internal static EMF From(object value) {
            return (EMF)value;
        }
    }
    internal sealed class ThfArrayLength {
        internal static int Of(THF[] items) {
            return items.Length;
        }
    }
    internal sealed class VkfArrayLength {
        internal static int Of(VKF[] items) {
            return items.Length;
        }
    }
    /// <summary>
    /// An as cast returns null both for null input and for an object of another type, so callers
    /// cannot tell those two cases apart.
    /// </summary>
    internal sealed class JmfTryCast {
        internal static JMF From(object value) {
            return value as JMF;
        }
    }
    /// <summary>
    /// The throwing counterpart of PbfTryCast: a wrong type raises InvalidCastException instead of
    /// giving null.
    /// </summary>
    internal sealed class PbfCast {
        internal static PBF From(object value) {
            return (PBF)value;
        }
    }
    /// <summary>
    /// String == compares ordinally and case-sensitively. Two nulls are equal, but null and empty
    /// are not; for example, "abc" against "ABC" gives false.
    /// </summary>
    internal sealed class StringEquality {
        internal static bool AreEqual(string left, string right) {
            return left == right;
        }
    }
    internal sealed class SdfGdfArrayLength {
        internal static int Of(SDF.GDF[] items) {
            return items.Length;
        }
    }
    /// <summary>
    /// A hard cast to NKF; input of another type throws InvalidCastException.
    /// </summary>
    internal sealed class NkfCast {
        internal static NKF From(object value) {
            return (NKF)value;
        }
    }
    internal sealed class BohTryCast {
        internal static BOH From(object value) {
            return value as BOH;
        }
    }
    /// <summary>
    /// An object whose runtime type is string[] passes this cast, but an object[] that only holds
    /// strings throws InvalidCastException.
    /// </summary>
    internal sealed class StringArrayCast {
        internal static string[] From(object value) {
            return (string[])value;
        }
    }
    internal sealed class SbfArrayLength {
        internal static int Of(SBF[] items) {
            return items.Length;
        }
    }
    internal sealed class SbfTryCast {
        internal static SBF From(object value) {
            return value as SBF;
        }
    }
    /// <summary>
    /// Overwrites the caller's variable through ref with default(CGF): null for a reference type,
    /// or all fields zeroed for a struct.
    /// </summary>
    internal sealed class CgfReset {
        internal static void Clear(ref CGF value) {
            value = default(CGF);
        }
    }
    internal sealed class NkfArrayLength {
        internal static int Of(NKF[] items) {
            return items.Length;
        }
    }
    /// <summary>
    /// string.Concat treats null elements as empty and throws ArgumentNullException for a null
    /// array; for example, {"a", null, "b"} gives "ab".
    /// </summary>
    internal sealed class StringConcatenation {
        internal static string Join(string[] parts) {
            return string.Concat(parts);
        }
    }
    internal sealed class QmfArrayLength {
        internal static int Of(QMF[] items) {
            return items.Length;
        }
    }
    internal sealed class SbfCast {
        internal static SBF From(object value) {
            return (SBF)value;
        }
    }
    internal sealed class PbfTryCast {
        internal static PBF From(object value) {
            return value as PBF;
        }
    }
    internal sealed class SdfCdfArrayLength {
        internal static int Of(SDF.CDF[] items) {
            return items.Length;
        }
    }
    internal sealed class JefArrayLength {
        internal static int Of(JEF[] items) {
            return items.Length;
        }
    }
    /// <summary>
    /// Passes left and right to BLF.I in the order given and returns its result.
    /// </summary>
    internal sealed class BlfEquality {
        internal static bool AreEqual(BLF left, BLF right) {
            return BLF.I(left, right);
        }
    }
    internal sealed class NmfArrayLength {
        internal static int Of(NMF[] items) {
            return items.Length;
        }
    }
    internal sealed class IkhTryCast {
        internal static IKH From(object value) {
            return value as IKH;
        }
    }
    internal sealed class PcfArrayLength {
        internal static int Of(PCF[] items) {
            return items.Length;
        }
    }
    /// <summary>
    /// XVD is an interface, since IMediaTrack and IOrderedItem extend it. This cast therefore
    /// succeeds for any object that implements it, and returns null for null.
    /// </summary>
    internal sealed class XvdCast {
        internal static XVD From(object value) {
            return (XVD)value;
        }
    }
    internal sealed class BmfArrayLength {
        internal static int Of(BMF[] items) {
            return items.Length;
        }
    }
    internal sealed class OmfCast {
        internal static OMF From(object value) {
            return (OMF)value;
        }
    }
    /// <summary>
    /// DateTime == compares only Ticks and ignores Kind. A Utc value and a Local value with the
    /// same ticks therefore count as equal, even though they may name different instants.
    /// </summary>
    internal sealed class DateTimeEquality {
        internal static bool AreEqual(DateTime left, DateTime right) {
            return left == right;
        }
    }
    internal sealed class SdfTryCast {
        internal static SDF From(object value) {
            return value as SDF;
        }
    }
    internal sealed class EmfTryCast {
        internal static EMF From(object value) {
            return value as EMF;
        }
    }
    internal sealed class NmfCast {
        internal static NMF From(object value) {
            return (NMF)value;
        }
    }
    /// <summary>
    /// Passes left and right to BLF.BB in the order given.
    /// </summary>
    internal sealed class BlfSecondOperation {
        internal static BLF Apply(BLF left, BLF right) {
            return BLF.BB(left, right);
        }
    }
    internal sealed class LkhTryCast {
        internal static LKH From(object value) {
            return value as LKH;
        }
    }
    internal sealed class QkhTryCast {
        internal static QKH From(object value) {
            return value as QKH;
        }
    }
    internal sealed class JefCast {
        internal static JEF From(object value) {
            return (JEF)value;
        }
    }
    internal sealed class TdfTryCast {
        internal static TDF From(object value) {
            return value as TDF;
        }
    }
    internal sealed class GhfTryCast {
        internal static GHF From(object value) {
            return value as GHF;
        }
    }
    /// <summary>
    /// Array covariance lets any reference-type array, such as a string[], be passed here.
    /// </summary>
    internal sealed class ObjectArrayLength {
        internal static int Of(object[] items) {
            return items.Length;
        }
    }
    /// <summary>
    /// Passes left and right to BLF.AB in the order given.
    /// </summary>
    internal sealed class BlfFirstOperation {
        internal static BLF Apply(BLF left, BLF right) {
            return BLF.AB(left, right);
        }
    }
    internal sealed class OmfArrayLength {
        internal static int Of(OMF[] items) {
            return items.Length;
        }
    }
    /// <summary>
    /// Every element of a new string array starts as null, not as an empty string.
    /// </summary>
    internal sealed class StringArrayFactory {
        internal static string[] Create(int length) {
            return new string[length];
        }
    }
    internal sealed class TbfCast {
        internal static TBF From(object value) {
            return (TBF)value;
        }
    }
    internal sealed class McfArrayLength {
        internal static int Of(MCF[] items) {
            return items.Length;
        }
    }
    /// <summary>
    /// Resets the pair to default, so both Key and Value become null.
    /// </summary>
    internal sealed class KeyValuePairReset {
        internal static void Clear(ref KeyValuePair<string, object> value) {
            value = default(KeyValuePair<string, object>);
        }
    }
    internal sealed class UIntArrayFactory {
        internal static uint[] Create(int length) {
            return new uint[length];
        }
    }
    internal sealed class BmfTryCast {
        internal static BMF From(object value) {
            return value as BMF;
        }
    }
    /// <summary>
    /// Returns the object only when it already is a string; no ToString conversion happens, so a
    /// boxed 5 gives null.
    /// </summary>
    internal sealed class StringTryCast {
        internal static string From(object value) {
            return value as string;
        }
    }
    internal sealed class VohReset {
        internal static void Clear(ref VOH value) {
            value = default(VOH);
        }
    }
    internal sealed class HbfCast {
        internal static HBF From(object value) {
            return (HBF)value;
        }
    }
    internal sealed class WbfCast {
        internal static WBF From(object value) {
            return (WBF)value;
        }
    }
    internal sealed class McfCast {
        internal static MCF From(object value) {
            return (MCF)value;
        }
    }
    /// <summary>
    /// A hard cast to IEntity; an object that does not implement it throws InvalidCastException.
    /// </summary>
    internal sealed class EntityCast {
        internal static IEntity From(object value) {
            return (IEntity)value;
        }
    }
    internal sealed class UIntArrayLength {
        internal static int Of(uint[] items) {
            return items.Length;
        }
    }
    internal sealed class JefTryCast {
        internal static JEF From(object value) {
            return value as JEF;
        }
    }
    /// <summary>
    /// Returns the runtime handle of the closed generic type AirCommand&lt;AssetMetrics&gt;;
    /// Type.GetTypeFromHandle turns the handle back into a Type.
    /// </summary>
    internal sealed class AssetMetricsCommandType {
        internal static RuntimeTypeHandle GetHandle() {
            return typeof(ZALRELIN.Device.IOS.Protocols.ATCCommands.AirCommand<ZALRELIN.Device.IOS.Protocols.ATCCommands.AssetMetrics>).TypeHandle;
        }
    }
}
