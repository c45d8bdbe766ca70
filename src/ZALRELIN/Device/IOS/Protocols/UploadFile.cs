namespace ZALRELIN.Device.IOS.Protocols
{
	using System.Runtime.InteropServices;

		/// <summary>
	/// type of uploading, associated to the local file path and device file path
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct UploadFile
	{
		/// <summary>
		/// path about local
		/// </summary>
		public string localpath;

		/// <summary>
		/// path about device
		/// </summary>
		public string devpath;
	};
}
