/*
 * Declares native entry points in a bundled dynamic library, a thin wrapper over one of them, and
 * helpers that copy a marshalable struct to and from a byte array through unmanaged memory.
 * CalcArtworkPath turns a numeric id into its decimal string, passes it to the native hash routine
 * and reports success when the native result is zero; the other imports are exposed to callers as
 * they are. The struct helpers allocate an unmanaged buffer of the struct's marshaled size, copy
 * through it, and free it in a finally block, so the buffer is released even when marshaling
 * throws.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM
{
	public static class Common
	{
		/// <summary>
		/// Returns true only when the native routine returns 0; dir and hashId hold whatever the
		/// native side wrote. For example, id 42 is sent as the string "42".
		/// </summary>
		public static bool  CalcArtworkPath(long id, out string dir, out string hashId)
		{
			return CalcArtWorkHash(id.ToString(), out dir, out hashId) == 0;
		}
		
		/// <summary>
		/// Strings here are marshaled as BSTRs in both directions, while other imports mix in LPStr
		/// parameters, so each parameter's marshaling has to match the native signature one by one.
		/// </summary>
		[DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", CharSet = CharSet.Ansi, ExactSpelling = true, EntryPoint = "CalcArtWorkHash", SetLastError = false)]
		private static extern int CalcArtWorkHash([MarshalAs(UnmanagedType.BStr)]string dbId, [MarshalAs(UnmanagedType.BStr)]out string dir, [MarshalAs(UnmanagedType.BStr)]out string hashId);


		[DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", CharSet = CharSet.Ansi, ExactSpelling = true, EntryPoint = "GetiTunesVersion", SetLastError = false)]
		public static extern int GetMaciTunesVersion([MarshalAs(UnmanagedType.LPStr)]out string version);

		[DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", CharSet = CharSet.Ansi, ExactSpelling = true, EntryPoint = "GetVideoArtwork", SetLastError = false)]
		public static extern int GetVideoArtwork([MarshalAs(UnmanagedType.BStr)]string path, [MarshalAs(UnmanagedType.BStr)]out string outPath);

		[DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", CharSet = CharSet.Ansi, ExactSpelling = true, EntryPoint = "CheckEncryBackup", SetLastError = false)]
		public static extern int CheckEncryBackup([MarshalAs(UnmanagedType.LPStr)]string uuid);
		
		[DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", CharSet = CharSet.Ansi, ExactSpelling = true, EntryPoint = "CheckFindMyiPhone", SetLastError = false)]
		public static extern int CheckFindMyiPhone([MarshalAs(UnmanagedType.LPStr)]string uuid, [MarshalAs(UnmanagedType.BStr)]string Savepath);
		
		[DllImport("@executable_path/../MonoBundle/iMobileDevice.dylib", CharSet = CharSet.Ansi, ExactSpelling = true, EntryPoint = "GetPhotoThumbs", SetLastError = false)]
		public static extern int GetPhotoThumbs([MarshalAs(UnmanagedType.BStr)]string srcPath, [MarshalAs(UnmanagedType.LPStr)]out string desPath, [MarshalAs(UnmanagedType.LPStr)]string deviceType);
	}	
	
	public static class Struct_Transform
	{
		public static byte[] StructToBytes(object structObj)
		{
			// The size comes from the marshaled layout, not the managed one, so the returned array
			// is exactly Marshal.SizeOf bytes long.
			int size = Marshal.SizeOf(structObj);
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				// fDeleteOld is false because the buffer was just allocated and holds no earlier
				// structure to release.
				Marshal.StructureToPtr(structObj, buffer, false);
				byte[] bytes = new byte[size];
				Marshal.Copy(buffer, bytes, 0, size);
				return bytes;
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		public static object BytesToStruct(byte[] bytes, Type strcutType)
		{
			int size = Marshal.SizeOf(strcutType);
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				// Exactly the marshaled size is copied from the start of bytes: a shorter array
				// makes Marshal.Copy throw, and trailing bytes are ignored.
				Marshal.Copy(bytes, 0, buffer, size);
				return Marshal.PtrToStructure(buffer, strcutType);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}
}
