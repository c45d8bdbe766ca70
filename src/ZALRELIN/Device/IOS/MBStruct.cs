namespace ZALRELIN.Device.IOS
{
    using System.Runtime.InteropServices;

	/// <summary>
	/// set or get devvice timeout
	/// </summary>
	public enum TimeOutType:int
	{
		/// <summary>
		/// send buffer
		/// </summary>
		SO_SNDBUF   = 0x1001,  
		
		/// <summary>
		/// receive buffer
		/// </summary>
		SO_RCVBUF   = 0x1002,  

		/// <summary>
		/// send para
		/// </summary>
		SO_SNDLOWAT = 0x1003,   

		/// <summary>
		/// receive para
		/// </summary>
		SO_RCVLOWAT = 0x1004,  

		/// <summary>
		/// send time
		/// </summary>
		SO_SNDTIMEO = 0x1005,    

		/// <summary>
		/// receive time
		/// </summary>
		SO_RCVTIMEO = 0x1006, 

		/// <summary>
		/// error
		/// </summary>
		SO_ERROR    = 0x1007,  

		/// <summary>
		/// type
		/// </summary>
		SO_TYPE     = 0x1008,   
	}

	/// <summary>
	/// indicates all notes
	/// </summary>
	public enum NoteType
	{
		/// <summary>
		/// Old is zero, so a default NoteType reads as the old format.
		/// </summary>
		Old = 0, 
		New
	};

	/// <summary>
	/// Both fields are 64-bit here; the native side must use the same width or the layout breaks.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct timeval
	{
		/// <summary>
		/// long : sec
		/// </summary>
		public long tv_sec;
		
		/// <summary>
		/// long : usec
		/// </summary>
		public long tv_usec;
	}	

	/// <summary>
	/// Explicit values are sent to the device, so they must not be renumbered.
	/// </summary>
	public enum SyncType
	{
		/// <summary>
		/// fast
		/// </summary>
		Fast = 0,

		/// <summary>
		/// slow
		/// </summary>
		Slow = 1,

		/// <summary>
		/// reset
		/// </summary>
		Reset = 2,
	}
}
