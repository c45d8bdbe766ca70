/*
 * An upload item that copies a local file or a supplied stream to a device path built from its
 * persistent id. It also supplies the sync record that SHF puts in the sync plist. A file path is
 * opened lazily on first use of SourceStream. Whether the stream is disposed depends on
 * closeSourceStream, which is always true for the path constructor and chosen by the caller for
 * the stream constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WindowsMobile.iPhone.FileHandler;
using WindowsMobile.iPhone.Shell;
using WindowsMobile.iPhone.Shell.Database;

namespace WindowsMobile.iPhone.Transfer.Media
{
	internal class THF : IMF
	{
		protected Stream sourceStream;
		protected bool closeSourceStream;
		private string sourceFilePath;
		private string displayName;
		private ILJ transferInfo;
		protected YEB device;
		
		public THF( string sourceFilePath, string displayName, BKK onProgressChangedHandler,
			object tag )
			: base( new MLJ().DB(), null, null, onProgressChangedHandler, 
				tag, null, FKK.Upload )
		{
			this.sourceFilePath = sourceFilePath;
			this.closeSourceStream = true;
			this.displayName = displayName;
			base.UF = GLOBALIZATION.WTM_DEVICE_IMPORT_MEDIA_FILE_NAME_DISPLAY;
		}
		
		public THF( Stream sourceFile, bool closeFileAfterProcess, 
			string displayName, BKK onProgressChangedHandler, object tag )
			: base( new MLJ().DB(), null, null, onProgressChangedHandler, 
				tag, null, FKK.Upload )
		{
			this.sourceStream = sourceFile;
			this.closeSourceStream = closeFileAfterProcess;
			this.displayName = displayName;
			base.UF = GLOBALIZATION.WTM_DEVICE_IMPORT_MEDIA_FILE_NAME_DISPLAY;
		}
		
		protected void CloseSourceStream()
		{
			Stream srcFile = sourceStream;
			
			if ( srcFile != null )
			{
				if ( closeSourceStream )
				{
					srcFile.Dispose();
					// Replacing the stream with Stream.Null keeps SourceStream from reopening the
					// file, since that getter opens a file only when the field is null.
					sourceStream = Stream.Null;
				}
			}
		}
		
		/// <summary>
		/// With no device, nothing is copied and the result is false. `&amp;=` still runs base.I in
		/// every case. A skipped or failed copy deletes the partly written device file.
		/// </summary>
		protected override bool I( object context )
		{
			bool ok = false;
			
			if ( device != null )
			{
				string tmpFilePath = this.DeviceFilePath;
				WEB gwd = this.device.I;
				
				if ( !QB )
				{
					using ( Stream dst = gwd.EB( tmpFilePath ) )
					{
						ok = CopyStream( SourceStream, dst );
					}
				}
				
				if ( !ok )
				{
					gwd.DB( tmpFilePath );
				}
			}
			
			ok &= base.I( context );
			return ok;
		}
		
		protected bool CopyStream( Stream src, Stream dst )
		{
			// The buffer is 1 MiB, or for a seekable source a twentieth of its length rounded down
			// to 4096 bytes and capped at 2 MiB. A 100 MB source gives 5,242,880, capped to 2 MiB;
			// a 10 MB source gives 524,288, raised to 1 MiB.
			int bufferSize = 0x100000;

			if ( src.CanSeek )
			{
				bufferSize = Math.Max( bufferSize,
					Math.Min( 2 * 1024 * 1024, ( int )( src.Length / 20 / 
					4096 ) * 4096 ) );
			}

			TransferTask task = DestFileStreamTask.I( src, dst, bufferSize );
			bool rt = base.KE( task, 1.0 );

			return rt;
		}
		
		private ILJ CreateTransferInfo()
		{
			ILJ tInfo = new ILJ();
			ILJ localItem = new ILJ();
			ILJ deviceItem = new ILJ();
			ILJ metadata = new ILJ();
			ILJ mInfo = new ILJ();
			tInfo.Add( "LocalItem", localItem );
			tInfo.Add( "DeviceItem", deviceItem );
			tInfo.Add( "MetaData", metadata );
			tInfo.Add( "Metadata", mInfo );
			tInfo.I( TTM.WNF, TTM.XNF );
			
			( ( Dictionary<string, object> )tInfo ).Add( TTM.VNF, PersistentId );
			
			( ( Dictionary<string, object> )deviceItem ).Add( TTM.YNF, true );
			( ( Dictionary<string, object> )deviceItem ).Add( TTM.ANF, 0 );
			( ( Dictionary<string, object> )deviceItem ).Add( TTM.BNF, DateTime.Now );
			deviceItem.I( TTM.HTF, TTM.UNF );
			mInfo.I( TTM.JTF, TTM.VNF );
			
			return tInfo;
		}
		
		// Get transfer information
		// Includes metadata, device item etc
		public ILJ TransferInfo
		{
			get
			{
				// The record is built once and cached, so the DateTime.Now inside it is the time
				// of first access.
				if ( transferInfo == null )
				{
					transferInfo = CreateTransferInfo();
				}

				return transferInfo;
			}
		}
		
		public Stream SourceStream
		{
			get
			{
				if ( sourceStream == null )
				{
					// With an empty path and no stream set, this returns null.
					if ( !String.IsNullOrEmpty( sourceFilePath ) )
					{
						sourceStream = new FileStream( sourceFilePath, FileMode.Open,
							FileAccess.Read, FileShare.ReadWrite );
						closeSourceStream = true;
					}
				}
				
				return sourceStream;
			}
		}
		
		public long PersistentId
		{
			get
			{
				return ( ( IMF )this ).UF;
			}
		}
		
		public string DeviceFilePath
		{
			get
			{
				// The file name is the persistent id, placed in the TTM.HTF directory that SHF
				// creates before copying.
				return ELJ.AB( TTM.HTF, PersistentId.ToString() );
			}
		}
		
		public string DisplayName
		{
			get
			{
				return displayName;
			}
		}
	}
}
