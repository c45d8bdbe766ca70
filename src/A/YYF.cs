/*
 * Filters and tracks the entries passed in, deciding which to accept and when everything expected
 * has arrived. WB accepts whatever the base accepts, plus, for one domain, any relative path that
 * starts with an accepted prefix. ZB records each entry name. When the entry matching the primary
 * key arrives, LoadBackupIndex reads that database through XYF to learn the expected names and
 * counts the names already seen. Once iu has reached the primary file count and every expected
 * name has been matched, ZB passes a WNF to base.VF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using B;

namespace A
{
    /// <summary>
    /// Db file wrapper
    /// </summary>
    internal class YYF : RNF
    {
        static YYF()
        {
            // Each table has exactly one entry. The constructor hands primaryFiles and
            // secondaryFiles to the base, while acceptedPrefixes is used only by WB.
            primaryFiles = new Dictionary<string, string>()
            {
                { VZF.I( 173840 ), VZF.I( 173921 ) },
            };

            secondaryFiles = new Dictionary<string, string>()
            {
                { VZF.I( 173994 ), VZF.I( 174055 ) },
            };

            // The key here is the same prefix string that XYF.NHB puts on every path it returns.
            acceptedPrefixes = new Dictionary<string, string>()
            {
                { VZF.I( 173803 ), VZF.I( 174055 ) },
            };
        }

        public YYF( XYE connection )
            : base( YYF.primaryFiles, YYF.secondaryFiles, RNF.QNF.Z )
        {
            this.connection = connection;
        }

        public override void ZB( XZE entry )
        {
            base.ZB( entry );

            bool found = false;
            // Before the index is loaded, names are only recorded. LoadBackupIndex counts them
            // later, so entries that arrive early still count.
            if( this.backupFiles != null )
            {
                found = this.backupFiles.ContainsKey( entry.EB );
                if( found )
                {
                    ++this.matchedCount;
                }
                this.seenFiles.Add( entry.EB );
            }
            else
            {
                this.seenFiles.Add( entry.EB );
            }

            // The name comparison ignores case.
            if( string.Equals( entry.EB, VZF.I( 173840 ), StringComparison.OrdinalIgnoreCase ) )
            {
                this.LoadBackupIndex( entry.EB );
                found = true;
            }

            // primaryFiles holds one entry. Example: with iu at 1 and 3 expected names, the WNF is
            // handed over once matchedCount reaches 3.
            if( ( this.iu >= YYF.primaryFiles.Count )
                && ( this.backupFiles != null ) )
            {
                if( this.matchedCount >= this.backupFiles.Count )
                {
                    base.VF( new WNF( this.iv ) );
                }
            }
        }
        
        public override bool WB( string root, string relativePath, string domain, NJL entry )
        {
            // Exceptions thrown while checking prefixes are logged and the path is rejected,
            // instead of the exception propagating.
            bool accepted = base.WB( root, relativePath, domain, entry );
            if( !accepted )
            {
                try
                {
                    if( !string.IsNullOrEmpty( relativePath ) )
                    {
                        // The prefix rule applies only when ZZF.I matches root against the domain
                        // string.
                        if( ZZF.I( root, VZF.I( 5658 ) ) )
                        {
                            foreach( KeyValuePair<string, string> prefix in YYF.acceptedPrefixes )
                            {
                                // The first matching prefix is enough, and the comparison ignores
                                // case.
                                if( relativePath.StartsWith( prefix.Key, StringComparison.OrdinalIgnoreCase ) )
                                {
                                    accepted = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch( Exception ex )
                {
                    VPK.I( ex );
                    accepted = false;
                }
            }
            return ( accepted );
        }

        private void LoadBackupIndex( HJL source )
        {
            try
            {
                // The connection's I.I value is passed as the version, and the XYF is disposed
                // when the using block ends.
                using( XYF index = new XYF( source, this.connection.I.I ) )
                {
                    IList<string> paths = index.NHB();
                    // backupFiles is assigned only after NHB returns, so a failed read leaves it
                    // as it was before.
                    this.backupFiles = new Dictionary<string, string>();
                    
                    foreach( string path in paths )
                    {
                        // Keys come from RZE.DB of the domain and each path. A later path with the
                        // same key overwrites the earlier value, so that key is counted once.
                        string key = RZE.DB( VZF.I( 5658 ), path );
                        string value = path;

                        this.backupFiles[ key ] = value;
                    }
                    if( this.backupFiles.Count > 0 )
                    {
                        // This catches up on names that ZB recorded before the index existed.
                        foreach( string seen in this.seenFiles )
                        {
                            if( this.backupFiles.ContainsKey( seen ) )
                            {
                                ++this.matchedCount;
                            }
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                // Failures are logged and swallowed, and ZB carries on with the same entry.
                VPK.I( ex );
            }
        }

        private XYE connection;
        private const string VoicemailDbHash = "992df473bbb9e132f4b3b6e4d33f72171e97bc7a";

        private Dictionary<string, string> backupFiles;
        /// <summary>
        /// matchedCount is compared with backupFiles.Count in ZB to decide completion.
        /// </summary>
        private int matchedCount = 0;

        private List<string> seenFiles = new List<string>();

        private static Dictionary<string, string> primaryFiles;
        private static Dictionary<string, string> secondaryFiles;
        private static Dictionary<string, string> acceptedPrefixes;
    }
}
