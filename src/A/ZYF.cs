using System;
using System.Collections.Generic;
using System.IO;
using B;

namespace A
{
	internal partial class ZYF : ITK
	{
		public ZYF( NYF library, EJL source, EJL target, ZALRELIN.Device.SyncCompletedHandler callback, object state )
			: base( callback, state )
		{
			this.library = library;

			this.sourceFolder = source;
			this.targetFolder = target;

			// Example: major 9 sets modernLayout only; major 11 sets both flags; major 7 sets
			// neither.
			this.hashedLayout = ( library.VC.I.I.Major >= 10 );
			this.modernLayout = ( library.VC.I.I.Major >= 8 );
		}

		protected override bool I( object state )
		{
			bool success = false;
			// When YB.Z is true, the entries from YB.GB are added to and no manifest work runs, so
			// this path always reports success.
			if( this.library.YB.Z )
			{
				this.entries = this.library.YB.GB;
				this.VF();
				success = true;
			}
			else
			{
				// A fresh dictionary means nothing from YB is reused on this path.
				this.entries = new Dictionary<string, MAF>();
				this.VF();

				IJL manifest = KAF.I( this.library.VC, this.sourceFolder, true );
				// The result of running the SAF.VF task as a subtask becomes this task's result.
				success = this.UE( SAF.VF( manifest, this.entries.Values, true ) );
			}

			return ( success );
		}

		/// <summary>
		/// Every target-side lookup goes through MapPath, so the layout choice is made in one
		/// place.
		/// </summary>
		private IJL VF( string path )
		{
			return ( this.targetFolder.IF( this.MapPath( path ) ) );
		}

		private string MapPath( string path )
		{
			if( ( this.hashedLayout ) && ( !string.IsNullOrEmpty( path ) ) )
			{
				// Example: with hashedLayout on, a 40-character name starting "ab" is placed
				// through QE.I("ab", name); names of 20 characters or fewer are used as they are.
				if( path.Length > 20 )
				{
					// When hashedLayout is on, targetFolder must be a PJL, or this cast throws
					// InvalidCastException.
					return ( ( ( PJL )this.targetFolder ).QE.I( path.Substring( 0, 2 ), path ) );
				}
			}
			return ( path );
		}

		private void VF()
		{
			// Every entry built below belongs to this one domain string.
			string domain = VZF.I( 5658 );
			if( this.modernLayout )
			{
				this.VF( domain, string.Empty, null, NAF.IAK, 16832 + 9 );
				
				this.VF( domain, VZF.I( 5679 ), null, NAF.IAK, 16832 + 9 );

				this.VF( domain, VZF.I( 174104 ), null, NAF.HAK, 16832 );

				IJL database = this.sourceFolder.IF( ZOK.I( VZF.I( 5221 ), VZF.I( 174137 ), VZF.I( 174154 ) ) );
				this.VF( domain, VZF.I( 174179 ), database, NAF.GAK, true, 33188 );

				IJL sharedMemory = this.sourceFolder.IF( ZOK.I( VZF.I( 5221 ), VZF.I( 174137 ), VZF.I( 174256 ) ) );
				// When the file is missing, a stream from VRK.AB is opened and closed at once and
				// DF is called on it, before the entry is added with true.
				if( !sharedMemory.FJ )
				{
					using( VRK.AB( sharedMemory ) )
					{
					}
					sharedMemory.DF();
				}
				this.VF( domain, VZF.I( 174289 ), sharedMemory, NAF.GAK, true, 33188 );
				IJL writeAheadLog = this.sourceFolder.IF( ZOK.I( VZF.I( 5221 ), VZF.I( 174137 ), VZF.I( 174356 ) ) );
				// The write-ahead-log file gets the same handling as the shared-memory file above.
				if( !writeAheadLog.FJ )
				{
					using( VRK.AB( writeAheadLog ) )
					{
					}
					writeAheadLog.DF();
				}
				this.VF( domain, VZF.I( 174389 ), writeAheadLog, NAF.GAK, true, 33188 );

				IJL databaseCopy = this.sourceFolder.IF( ZOK.I( VZF.I( 5221 ), VZF.I( 174137 ), VZF.I( 174154 ) ) );
				if( !databaseCopy.FJ )
				{
					XRK.I( database, databaseCopy, true );
				}
				this.VF( domain, VZF.I( 174456 ), databaseCopy, NAF.GAK, true, 33188 );
			}
			else
			{
				// The older layout adds the same three folder entries. It adds the database once,
				// and adds the two side files with false, creating neither of them.
				this.VF( domain, string.Empty, null, NAF.IAK, 16832 + 9 );
				this.VF( domain, VZF.I( 5679 ), null, NAF.IAK, 16832 + 9 );

				this.VF( domain, VZF.I( 174104 ), null, NAF.HAK, 16832 );

				IJL file = this.sourceFolder.IF( ZOK.I( VZF.I( 5221 ), VZF.I( 174137 ), VZF.I( 174154 ) ) );
				this.VF( domain, VZF.I( 174456 ), file, NAF.GAK, true, 33188 );

				file = this.sourceFolder.IF( ZOK.I( VZF.I( 5221 ), VZF.I( 174137 ), VZF.I( 174256 ) ) );
				// false here, where the newer layout passes true for the same file.
				this.VF( domain, VZF.I( 174289 ), file, NAF.GAK, false, 33188 );

				file = this.sourceFolder.IF( ZOK.I( VZF.I( 5221 ), VZF.I( 174137 ), VZF.I( 174356 ) ) );
				this.VF( domain, VZF.I( 174389 ), file, NAF.GAK, false, 33188 );
			}
		}

		private void VF( string domain, string path, Dictionary<string, string> folders )
		{
			// path must be non-null and not a root, because GetDirectoryName then returns null and
			// Replace would throw.
			string folder = Path.GetDirectoryName( path );
			folder = folder.Replace( VZF.I( 67615 ), VZF.I( 12683 ) );
			if( !string.IsNullOrEmpty( folder ) )
			{
				// folders stops a parent from being added twice. The recursive call adds that
				// parent's own parents first, so entries go in top-folder-first order.
				if( !folders.ContainsKey( folder ) )
				{
					folders.Add( folder, folder );
					
					this.VF( domain, folder, folders );

				}
			}
			// The path itself is always added, even when its folder was already present.
			this.VF( domain, path, null, NAF.HAK, 16832 );
		}

		private HJL VF( string path, HJL source )
		{
			IJL target = this.VF( path );
			try
			{
				// Only an existing source is copied; a missing source leaves the target untouched.
				if( source.FJ )
				{
					XRK.I( source, target, true );
				}
			}
			catch( Exception ex )
			{
				// A failed copy is logged with a fixed message, and the mapped target is still
				// returned.
				VPK.I( VZF.I( 5970 ), ex );
			}
			return ( target );
		}

		private NYF library;
		private Dictionary<string, MAF> entries;

		private EJL sourceFolder;
		private EJL targetFolder;

		/// <summary>
		/// hashedLayout implies modernLayout, since any major version of 10 or above is also 8 or
		/// above.
		/// </summary>
		private bool hashedLayout;
		private bool modernLayout;
	}
}
