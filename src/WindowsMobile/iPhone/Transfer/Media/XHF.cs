/*
 * Holds the fields of one transfer record. The filename constructor sets a random id, a new
 * upper-case GUID string, the content type and name.
 */
using System;

namespace WindowsMobile.iPhone.Transfer.Media
{
	internal class XHF
	{
		public int msg_id;
		public int id;
		public string guid;
		public string name;
		public string filename;
		public string mime_type;
		public long created_date;
		public long start_date;
		public int transfer_state;
		public long total_bytes;
		
		public XHF()
		{
		}
		
		public XHF( string filename )
		{
			// The random generator is seeded from a fresh GUID's hash code.
			this.id = new Random( Guid.NewGuid().GetHashCode() ).Next();
			this.guid = Guid.NewGuid().ToString().ToUpper();
			this.mime_type = GLOBALIZATION.ESD_CONTENT_TYPE;
			this.name = filename;
		}
	}
}
