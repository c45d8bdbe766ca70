using System.IO;
using WindowsMobile.iPhone.Shell;

namespace WindowsMobile.iPhone.Transfer.Media
{
	/// <summary>A transfer item whose source stream
	/// is initially a null stream.
	/// </summary>
	internal class UHF : THF
	{
        public UHF( string displayName, BKK onProgressChangedHandler,
			object tag )
			: base( string.Empty, displayName, onProgressChangedHandler, tag )
		{
			// The empty path and Stream.Null mean no file is ever opened; copies read zero bytes.
			this.sourceStream = Stream.Null;
		}
	}
}
