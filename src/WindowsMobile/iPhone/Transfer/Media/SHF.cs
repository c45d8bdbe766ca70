/*
 * Runs a media import to the device in two passes. Each pass builds a plist of sync records from
 * the items in vd, writes it as the next free numbered Sync_NNNNNNNN.plist, plus a .cig file when
 * a signature is produced, and then copies the matching upload items. The first pass carries
 * upload and delete records; the second, run only when delete records exist, carries delete
 * records for THF items. The field ve is shared: the create methods store its current value, and
 * SyncItems then overwrites it with the chosen file index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Globalization;
using WindowsMobile.iPhone.Database.iTunes;
using WindowsMobile.iPhone.Helper;
using WindowsMobile.iPhone.Shell;
using WindowsMobile.iPhone.Shell.Device;

namespace WindowsMobile.iPhone.Transfer.Media
{
	internal class SHF : HMF
	{		
		internal const string AIRLOCK_MEDIA_DIR = "/" + "Airlock" + "/"
		                                        + "Media" + "/";
		private const string SYNC_DIR_PATH = "/" + "iTunes_Control" + "/" 
											   + "Sync" + "/" + "Media";
		/// <summary>
		/// {0:D8} zero-pads the index to eight digits, so index 3 gives Sync_00000003.plist.
		/// </summary>
		private const string SYNC_RECORDS_INFO_FILE_PATH_FORMAT =
			SYNC_DIR_PATH + "/" + "Sync_{0:D8}.plist";
		/// <summary>
		/// The signature file reuses the plist path with ".cig" appended, so both share one index.
		/// </summary>
		private const string SYNC_RECORDS_INFO_SINATURE_FILE_PATH_FORMAT =
			SYNC_RECORDS_INFO_FILE_PATH_FORMAT + ".cig";
			
		public SHF( YEB device, IMF[] items, BKK callback, object state )
			: base( device, items, ZALRELIN.Device.MediaType.iPod, 
			ZALRELIN.Device.MediaCategoryType.Media, callback, state )
		{
		}
		
		/// <summary>
		/// The second SyncItems call replaces the result of the first, so when delete records exist
		/// the returned value reflects only that second pass.
		/// </summary>
		protected override bool I( object state )
		{
			bool bSuccess = false;
			base.UF = 7;
			
			if ( acw() )
			{
				base.YF();
				
				ILJ traSyncRecordsInfo;
				int transferItemsCount;
				
				traSyncRecordsInfo = CreateTransferSyncRecords( out transferItemsCount );
					
				if ( transferItemsCount >= 0 )
				{
					bSuccess = SyncItems( traSyncRecordsInfo, vd );				
					traSyncRecordsInfo = CreateDeleteSyncRecords( out transferItemsCount );
					
					if ( transferItemsCount > 0 )
					{
						bSuccess = SyncItems( traSyncRecordsInfo, STF.I );
					}
				}
			}

			return bSuccess;
		}
		
		private bool SyncItems( ILJ plist, IMF[] transferItems )
		{
			bool bSuccess = false;
			
			base.YF();
			int transferItemsCount = 0;
			
			if ( acw() )
			{
				if ( UF() )
				{
					MMK directoryAutoRelease = acu();
					MMK tmpirectoryAutoRelease = base.UF( new BKK( OnDeviceStatusChanged ), DOF.I );
					
					try
					{
						base.YF();
						
						// Creates the directory built by this RootPath call when it is missing,
						// before any plist is written.
						if ( !vc.HB( IEB.OS.RootPath( 'z', 'w', '7', 'I', 'R', '8', '4', '7', 's', '5', '5', '2', 'V', 'A', '3', '1', 'n', '5', '8' ) ) )
						{
							vc.IB( IEB.OS.RootPath( 'z', 'w', '7', 'I', 'R', '8', '4', '7', 's', '5', '5', '2', 'V', 'A', '3', '1', 'n', '5', '8' ) );
						}
						
						string plistFilePath = String.Empty;							

						// Probes indices from 1 upward and stops at the first path vc.GB reports
						// absent, leaving that index in ve. The plist's TTM.TNF entry is then
						// replaced with it, overriding the value stored when the plist was built.
						for ( ve = 1; ( ve < 1000000 ) && ( !QB ); ve++ )
						{
							plistFilePath = String.Format( NumberFormatInfo.InvariantInfo,
							                               SYNC_RECORDS_INFO_FILE_PATH_FORMAT, ve );

							if ( !vc.GB( plistFilePath ) )
							{
								break;
							}
						}

						( ( Dictionary<string, object> )plist )[ TTM.TNF ] = ve;
						
						if ( !QB )
						{
							if ( !String.IsNullOrEmpty( plistFilePath ) )
							{
								byte[] plistData = PropertyList.BinaryPropertyListParser.SaveAsBinaryPropertyListBytes( plist );

								// The signature is computed from the same bytes that are written,
								// so it matches the plist file exactly.
								byte[] signatureData = ( ( HMF )this ).UF.DB( plistData );
								UF( vc, plistFilePath, plistData );

								// With no signature, only the plist file is written.
								if ( signatureData != null )
								{
									string signatureFilePath = String.Format( NumberFormatInfo.InvariantInfo, 
										SYNC_RECORDS_INFO_SINATURE_FILE_PATH_FORMAT, ve );
									UF( vc, signatureFilePath, signatureData );
								}

								if ( OUK.I( NUK.Debug ) )
								{
									OUK.I( "CreatMediaSyncManifestFile:" + plist.ToString(), NUK.Debug );
								}
							}
						}
						
						base.YF();
						
						if ( !QB )
						{
							XF();

							List<THF> traItemsList = new List<THF>();
							
							if ( transferItems != null )
							{
								foreach ( IMF transferItem in transferItems )
								{
									THF traitem = ( transferItem as THF );
									
									if ( traitem != null )
									{
										traItemsList.Add( traitem );
									}
								}
							}
							
							ILJ manifest;
							
							if ( UF( out manifest ) )
							{
								base.YF();
								
								// A null manifest counts as success only when there are no THF
								// items to copy.
								if ( ( manifest != null ) )
								{
									transferItemsCount = TransferItems( traItemsList.ToArray(), manifest );
									bSuccess = base.EE( tmpirectoryAutoRelease );
								}
								else
								{
									bSuccess = traItemsList.Count == 0;
								}
							}
							else
							{
								base.YF();
							}
						}
					}
					catch( Exception ex )
					{
						// The exception and its message are kept on the instance and UF(2) is
						// called, so the caller sees false instead of an exception.
						OUK.Z( "Import media error", ex );
						
						base.UF = ex;
						CB = ex.Message;
						
						UF( 2 );
					}
					finally
					{
						// The two AutoRelease handles are released here whether the pass
						// succeeded, failed or was cancelled.
						if ( QB )
						{
							UF( 2 );
						}
						
						base.YF();
						base.EE( directoryAutoRelease );
						
						directoryAutoRelease.AB();
						tmpirectoryAutoRelease.AB();
					}
				}
			}
			
			return bSuccess;
		}
		
		/// <summary>
		/// Reacts only to AKK.Removing; each item in vd that has not completed then gets AB().
		/// </summary>
		private void OnDeviceStatusChanged( object sender, CKK e )
		{
			AKK disconnectType = e.IB;
			
			if ( disconnectType != AKK.Removing )
			{
				return;
			}

			base.UF = false;
			
			foreach ( IMF importer in vd )
			{
				if ( !importer.IsCompleted )
				{
					importer.AB();
				}
			}
		}
		
		/// <summary>
		/// Unlike the device-removal handler, this calls AB() on every item in vd, completed or
		/// not.
		/// </summary>
		protected override void IC( EventArgs e )
		{
			foreach ( IMF importer in vd )
			{
				importer.AB();
			}
		}
		
		/// <summary>
		/// Matches items to manifest entries by their JC key. Each matched, non-QB item is copied;
		/// a skipped or unmatched item gets VF(key, -1), as does any manifest entry left with vl
		/// false. Returns the number of successful copies.
		/// </summary>
		private int TransferItems( THF[] transferItems, ILJ maniftest )
		{
			int successCount = 0;
			Dictionary<string, GMF> transferedFileSyncTasks = base.UF( maniftest );
			
			if ( transferItems != null )
			{
				if ( transferItems.Length > 0 )
				{
					// Creates the TTM.HTF directory first, because each THF builds its device path
					// inside it.
					if ( !vc.HB( TTM.HTF ) )
					{
						vc.IB( TTM.HTF );
					}

					foreach ( THF transferItem in transferItems )
					{
						if ( base.QB )
						{
							break;
						}
						
						if ( !transferItem.QB )
						{
							GMF syncTask;
							
							if ( transferedFileSyncTasks.TryGetValue( transferItem.JC, out syncTask ) )
							{
								if ( TransferItem( transferItem, syncTask ) )
								{
									successCount++;
								}

								continue;
							}
						}
						
						VF( transferItem.JC, -1 );
					}
				}
			}
			
			// TransferItem sets vl on every entry it handles, so this loop reaches only manifest
			// entries that no item used.
			foreach ( KeyValuePair<string, GMF> delitemFile  in transferedFileSyncTasks )
			{
				if ( base.QB )
				{
					break;
				}

				if ( !delitemFile.Value.vl )
				{
					VF( delitemFile.Key, -1 );
				}
			}

			return successCount;
		}
		
		/// <summary>
		/// Always calls UE with the outcome and marks the task handled, even on failure, so
		/// TransferItems will not report that entry again.
		/// </summary>
		private bool TransferItem( THF transferItem, GMF syncTask )
		{
			bool bSuccess = false;
			bSuccess = transferItem.UF( uz, new ProgressChangedEventHandler( base.UF ) );
			
			if ( bSuccess )
			{
				OUK.I( NUK.Debug, "TransferedFile:  Local= {0} Device= {1}", new object [] { syncTask.I, transferItem.DisplayName } );
				bSuccess = ZF( syncTask.I, transferItem.DisplayName );
			}
			else
			{
				VF( syncTask.I, -1 );
			}
			
			transferItem.UE( bSuccess );
			syncTask.vl = true;
			return bSuccess;
		}
		
		/// <summary>
		/// Both create methods return a plist with a "Files" list, the current ve and the current
		/// time; the count reports how many records went into the list.
		/// </summary>
		private ILJ CreateTransferSyncRecords( out int transferItemCount )
		{
			ILJ plist = new ILJ();
			GLJ transferItems = new GLJ();
			( ( Dictionary<string, object> )plist ).Add( "Files", transferItems );
			
			( ( Dictionary<string, object> )plist ).Add( TTM.TNF, ve );
			( ( Dictionary<string, object> )plist ).Add( TTM.UNF, DateTime.Now );

			AddTransferRecords( transferItems );
			transferItemCount = transferItems.Count;

			return plist;
		}
		
		/// <summary>
		/// Items whose QB is set are skipped. Delete items need a non-empty UF and yield a record
		/// made of the formatted key and a long id; upload items contribute their cached
		/// TransferInfo; any other FKK value adds nothing.
		/// </summary>
		private void AddTransferRecords( GLJ transferItems )
		{
			foreach ( IMF atom in vd )
			{
				if ( atom.QB )
				{
					continue;
				}

				switch ( atom.UF )
				{
					case FKK.Delete:
						if ( !String.IsNullOrEmpty( atom.UF ) )
						{
							ILJ deleteItem = new ILJ();
							transferItems.Add( deleteItem );
							deleteItem.I( TTM.WNF, String.Format( ELJ.XNF, atom.UF ) );
							( ( Dictionary<string, object> )deleteItem ).Add
								( TTM.VNF, ( long )atom.UF );
						}

						break;

					case FKK.Upload:
						THF transferedItem = ( atom as THF );

						if ( transferedItem != null )
						{
							ILJ syncRecord = transferedItem.TransferInfo;
							
							if ( syncRecord != null )
							{
								transferItems.Add( syncRecord );
							}
						}

						break;
				}
			}
		}
		
		private ILJ CreateDeleteSyncRecords( out int transferItemCount )
		{
			ILJ plist = new ILJ();
			GLJ transferItems = new GLJ();
			( ( Dictionary<string, object> )plist ).Add( "Files", transferItems );
			
			( ( Dictionary<string, object> )plist ).Add( TTM.TNF, ve );
			( ( Dictionary<string, object> )plist ).Add( TTM.UNF, DateTime.Now );

			AddDeleteRecords( transferItems );
			transferItemCount = transferItems.Count;

			return plist;
		}
		
		/// <summary>
		/// Builds delete records only for THF items, in the same shape as the Delete case in
		/// AddTransferRecords.
		/// </summary>
		private void AddDeleteRecords( GLJ transferItems )
		{
			foreach ( IMF importMedia in vd )
			{
				if ( importMedia.QB )
				{
					continue;
				}
				
				THF ti = ( importMedia as THF );

				if ( ti != null )
				{
					if ( !String.IsNullOrEmpty( importMedia.UF ) )
					{
						ILJ deleteItem = new ILJ();
						transferItems.Add( deleteItem );
						deleteItem.I( TTM.WNF, String.Format( ELJ.XNF, importMedia.UF ) );
						( ( Dictionary<string, object> )deleteItem ).Add
							( TTM.VNF, ( long )importMedia.UF );
					}
				}
			}
		}
	}
}
