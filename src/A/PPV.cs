using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace A
{
    /// <summary>
    /// A COM interface with IUnknown layout; the method order defines the vtable and must not
    /// change.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("279297D7-16A7-4C1E-AE13-139073D93F5D")]
     interface PPV
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as Int32 instead of throwing, so callers must check it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 I(out Int32 I);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 Z([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Byte[] I, Int32 Z);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 DL([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Byte[] I, Int32 Z, SPV DL, Int32 LL);

        /// <summary>
        /// The string is marshaled with the default for COM, a BSTR, unless an attribute overrides
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 LL(string I, LPV Z, out Int32 DL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 WL(Int32 I, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] Byte[] Z, Int32 DL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 QL(Int64 I, Int32 Z, Int32 DL, Int64 LL);

        /// <summary>
        /// An explicit BSTR allocation; the marshaler frees it after the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 BL(Int64 I, Int32 Z, [MarshalAs(UnmanagedType.BStr)] String DL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 VL(Int64 I);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 OL(Int64 I);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 PL(Int64 I, [MarshalAs(UnmanagedType.BStr)] String Z);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 SL(Int64 I);

        /// <summary>
        /// Nineteen positional arguments; reordering any of them silently corrupts the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 XL(Int64 I, XPV Z, Int32 DL, Int32 LL, Int32 WL, Int32 QL, Int32 BL, Int32 VL, Int32 OL, Int32 PL, Int32 SL, Int32 XL, Int32 NL, Int32 IL, Int32 JL, Int32 AL, Int32 TL, Int32 HL, Int32 ZL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 NL(Int64 I, XPV Z, Int32 DL, [MarshalAs(UnmanagedType.BStr)] String LL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 IL(Int64 I, XPV Z, Int32 DL, [MarshalAs(UnmanagedType.BStr)] String LL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 JL(Int64 I, XPV Z);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 AL(out Int64 I);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 TL(out Int32 I);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 HL(Int32 I, out Int64 Z);

        /// <summary>
        /// SL is passed by ref, so a BSTR is marshaled both in and out.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 ZL(Int64 I, out Int32 Z, out Int32 DL, out Int32 LL, out Int32 WL, out Int64 QL, out Int32 BL, out Int32 VL, out Int32 OL, out Int32 PL, ref String SL, out Int32 XL, out Int32 NL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 GL(Int64 I, [MarshalAs(UnmanagedType.BStr)] String Z);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 YL(Int64 I, out Int32 Z);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 EL(Int64 I, Int32 Z, out Int64 DL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 KL(Int64 I, Int32 Z, Int32 DL, Int32 LL, Int32 WL, Int32 QL, Int64 BL, Int32 VL, Int32 OL, Int32 PL, Int32 SL, [MarshalAs(UnmanagedType.BStr)] String XL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 FL(Int64 I);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 UL(Int64 I, Int64 Z);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 DW(Int64 I, Int64 Z);

        /// <summary>
        /// An array without SizeParamIndex is marshaled by its managed length; Z carries the count
        /// to native code.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 LW([MarshalAs(UnmanagedType.LPArray)] Byte[] I, Int32 Z, String DL, out Int32 LL, Int32 WL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 WW([MarshalAs(UnmanagedType.LPArray)] Byte[] I, Int32 Z);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 QW(Int32 I);

        /// <summary>
        /// Takes no arguments; only the returned HRESULT reports success.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 BW();

        /// <summary>
        /// An out BSTR is freed by the marshaler after it is converted to a managed string.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 VW(Int32 I, out BPV Z, [MarshalAs(UnmanagedType.BStr)] out String DL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 OW(Int64 I, out Int64 Z);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 PW(Int64 I, Int32 Z, [MarshalAs(UnmanagedType.LPArray)] Byte[] DL);

        /// <summary>
        /// An out string without an attribute is marshaled as a BSTR under COM defaults.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 SW(Int64 I, Int32 Z, out String DL);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 XW(SPV I, NPV Z);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 NW(Int64 I, out BPV Z);

        /// <summary>
        /// Takes an XPV value, which holds either 1 or 6.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int32 IW(Int64 I, XPV Z, Int32 DL, Int64 LL);
    }
}
