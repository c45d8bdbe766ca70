/*
 * Wraps one native artwork object from a bundled native library. The constructor gets an opaque
 * handle from IOSFactory, and each instance method passes that handle as the first argument to the
 * extern function of the same name. Native int results and out values come back unchanged; no
 * return code is checked in managed code. The native object lives until Release hands the handle
 * back to IOSFactory and zeroes the field, so any call after that sends IntPtr.Zero. Calls work at
 * three levels: whole-buffer load and save, entries keyed by pid and id, and per-entry image
 * records keyed by correlation id.
 */
using System ;
using System.Runtime.InteropServices ;

namespace ZALRELIN.Device.IOS.COM
{
    public class IArtWork
    {
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetPrintfSize", ExactSpelling = true)]
        public static extern int GetPrintfSize(IntPtr handle , out int size);
        /// <summary>
        /// The byte array is marshalled as a pointer to its first element, so the native side knows
        /// its length only from size; size should not exceed buffer.Length.
        /// </summary>
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "ArtWork_Printf", ExactSpelling = true)]
        public static extern int Printf(IntPtr handle , [MarshalAs(UnmanagedType.LPArray)] byte[] buffer , int size);
        /// <summary>
        /// Parse and Write use the same buffer and size contract as Printf.
        /// </summary>
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "ArtWork_Parse", ExactSpelling = true)]
        public static extern int Parse(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "ArtWork_Write", ExactSpelling = true)]
        public static extern int Write(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int size);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetSize", ExactSpelling = true)]
        public static extern int GetSize(IntPtr handle, out int size);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetCount", ExactSpelling = true)]
        public static extern int GetCount(IntPtr handle , out int count);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetMaxID", ExactSpelling = true)]
        public static extern int GetMaxID(IntPtr handle , out int id);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetPidID", ExactSpelling = true)]
        public static extern int GetPidID(IntPtr handle, int index , out long pid , out int id);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "Add", ExactSpelling = true)]
        public static extern int Add(IntPtr handle , long pid , int id , int size);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "Del", ExactSpelling = true)]
        public static extern int Del(IntPtr handle , int id);
        /// <summary>
        /// The name comes back as a BSTR that the marshaller turns into a managed string; all other
        /// results are plain ints written through the out parameters.
        /// </summary>
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetIthmb", ExactSpelling = true)]
        public static extern int GetIthmb(IntPtr handle , int id , int correlationId , out int IthmbOffset , out int ImageSize , out int VerticalPadding , out int HorizontalPadding , out int ImageHeight , out int ImageWidth , out int MaxImageSize , [MarshalAs(UnmanagedType.BStr)]out String name);
        /// <summary>
        /// The managed name is converted to a BSTR for the duration of the call.
        /// </summary>
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddIthmb", ExactSpelling = true)]
        public static extern int AddIthmb(IntPtr handle, int id, int correlationId, int IthmbOffset, int ImageSize, int VerticalPadding, int HorizontalPadding, int ImageHeight, int ImageWidth, int MaxImageSize, [MarshalAs(UnmanagedType.BStr)]String name);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddDone", ExactSpelling = true)]
        public static extern int AddDone(IntPtr handle, int id);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetMhifSize", ExactSpelling = true)]
        public static extern int GetMhifSize(IntPtr handle, out int size);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetMhifValue", ExactSpelling = true)]
        public static extern int GetMhifValue(IntPtr handle, int index, out int correlationId, out int imageSize);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetIthmbByTrackPid", ExactSpelling = true)]
        public static extern int GetIthmbByTrackPid(IntPtr handle, long pid, int correlationId, out int IthmbOffset, out int ImageSize, out int VerticalPadding, out int HorizontalPadding, out int ImageHeight, out int ImageWidth, out int MaxImageSize, [MarshalAs(UnmanagedType.BStr)]out String name);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetOffset", ExactSpelling = true)]
        public static extern int GetOffset(IntPtr handle, int ID, int CorrelationID, out int IthmbOffset);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "ModifyOffset", ExactSpelling = true)]
        public static extern int ModifyOffset(IntPtr handle, int CorrelationID, int offset);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetIDByPid", ExactSpelling = true)]
        public static extern int GetIDByPid(IntPtr handle, long pid, out int ID);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "AddMhif", ExactSpelling = true)]
        public static extern int AddMhif(IntPtr handle, int CorrelationID, int ImageSize);
        [DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", EntryPoint = "GetArtworkIDCorrIDImageSize", ExactSpelling = true)]
        public static extern int GetArtworkIDCorrIDImageSize(IntPtr handle, int ArtworkID, int CorrelationID, out int ImageSize);

        /// <summary>
        /// Each instance owns its own native object, created through the factory keyed by this
        /// type.
        /// </summary>
        public IArtWork() 
        {
            handle = IOSFactory.CreateObjectPtr(typeof(IArtWork));
        }

        /// <summary>
        /// The class has no finalizer, so this is the only place the native object is handed back
        /// to the factory.
        /// </summary>
        public void Release()
        {
            IOSFactory.ReleaseObj(typeof(IArtWork), handle);
            // Zeroing means a second Release, or any later method call, passes IntPtr.Zero instead
            // of a pointer that was already released.
            handle = IntPtr.Zero;
        }

        /// <summary>
        /// The instance wrappers share names with the externs; overload resolution picks the extern
        /// because of the leading IntPtr argument, so these do not recurse.
        /// </summary>
        public int GetPrintfSize(out int size)
        {
            return GetPrintfSize(handle, out size);
        }

        public int Printf(byte[] buffer, int size)
        {
            return Printf(handle, buffer, size);
        }

        public int Parse(byte[] buffer, int size)
        {
            return Parse(handle, buffer, size);
        }

        public int Write(byte[] buffer, int size)
        {
            return Write(handle, buffer, size);
        }

        public int GetSize(out int size)
        {
            return GetSize(handle, out size);
        }

        public int GetCount(out int count)
        {
            return GetCount(handle, out count);
        }

        public int GetMaxID(out int id)
        {
            return GetMaxID(handle, out id);
        }

        public int GetPidID(int index, out long pid, out int id)
        {
            return GetPidID(handle, index, out pid, out id);
        }

        public int Add(long pid, int id, int size)
        {
            return Add(handle, pid, id, size);
        }

        public int Del(int id)
        {
            return Del(handle, id);
        }

        /// <summary>
        /// Looks up an image record by entry id and correlation id; GetIthmbByTrackPid returns the
        /// same fields but finds the entry by pid.
        /// </summary>
        public int GetIthmb(int id, int correlationId, out int IthmbOffset, out int ImageSize, out int VerticalPadding, out int HorizontalPadding, out int ImageHeight, out int ImageWidth, out int MaxImageSize, out String name)
        {
            return GetIthmb(handle, id, correlationId, out IthmbOffset, out ImageSize, out VerticalPadding, out HorizontalPadding, out ImageHeight, out ImageWidth, out MaxImageSize , out name);
        }

        public int AddIthmb(int id, int correlationId, int IthmbOffset, int ImageSize, int VerticalPadding, int HorizontalPadding, int ImageHeight, int ImageWidth, int MaxImageSize, String name)
        {
            return AddIthmb(handle, id, correlationId, IthmbOffset, ImageSize, VerticalPadding, HorizontalPadding, ImageHeight, ImageWidth, MaxImageSize, name);
        }

        public int AddDone(int id)
        {
            return AddDone(handle, id);
        }

        public int GetMhifSize(out int size)
        {
            return GetMhifSize(handle, out size);
        }

        public int GetMhifValue(int index, out int correlationId, out int imageSize)
        {
            return GetMhifValue(handle, index, out correlationId, out imageSize);
        }

        /// <summary>
        /// Same outputs as GetIthmb, with the entry selected by pid instead of id.
        /// </summary>
        public int GetIthmbByTrackPid(long pid, int correlationId, out int IthmbOffset, out int ImageSize, out int VerticalPadding, out int HorizontalPadding, out int ImageHeight, out int ImageWidth, out int MaxImageSize, out String name)
        {
            return GetIthmbByTrackPid(handle, pid, correlationId, out IthmbOffset, out ImageSize, out VerticalPadding, out HorizontalPadding, out ImageHeight, out ImageWidth, out MaxImageSize, out name);
        }

        public int GetOffset(int ID, int CorrelationID, out int IthmbOffset)
        {
            return GetOffset(handle, ID, CorrelationID, out IthmbOffset);
        }

        /// <summary>
        /// Takes only a correlation id, unlike GetOffset, which also needs the entry id.
        /// </summary>
        public int ModifyOffset(int CorrelationID, int offset)
        {
            return ModifyOffset(handle, CorrelationID, offset);
        }

        public int GetIDByPid(long pid, out int ID)
        {
            return GetIDByPid(handle, pid, out ID);
        }

        public int AddMhif(int CorrelationID, int ImageSize)
        {
            return AddMhif(handle, CorrelationID, ImageSize);
        }

        public int GetArtworkIDCorrIDImageSize(int ArtworkID, int CorrelationID, out int ImageSize)
        {
            return GetArtworkIDCorrIDImageSize(handle, ArtworkID, CorrelationID, out ImageSize);
        }

        /// <summary>
        /// Opaque native pointer, set once in the constructor and IntPtr.Zero after Release.
        /// </summary>
        private IntPtr handle;
    }
}
