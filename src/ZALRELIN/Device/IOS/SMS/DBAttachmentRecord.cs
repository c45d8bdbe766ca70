using System;
using System.Reflection;

namespace ZALRELIN.Device.IOS.SMS
{
    class DBAttachmentRecord
    {

        [Obfuscation(Exclude = true)]
        public int msg_id;

        [Obfuscation(Exclude = true)]
        public int id;

        [Obfuscation(Exclude = true)]
        public string guid;

        [Obfuscation(Exclude = true)]
        public string name;

        [Obfuscation(Exclude = true)]
        public string filename;

        [Obfuscation(Exclude = true)]
        public string mime_type;

        [Obfuscation(Exclude = true)]
        public long created_date;

        [Obfuscation(Exclude = true)]
        public long start_date;

        [Obfuscation(Exclude = true)]
        public int transfer_state;

        [Obfuscation(Exclude = true)]
        public long total_bytes;

        public DBAttachmentRecord()
        {
        }

        /// <summary>
        /// Builds a plain-text attachment from the given text, with a random id and an uppercase
        /// GUID. Each call seeds its own Random from a new GUID, so ids from calls made close
        /// together are not tied to the clock. The ids are still not checked for uniqueness.
        /// </summary>
        public DBAttachmentRecord(string text)
        {
            id = new Random(Guid.NewGuid().GetHashCode()).Next();
            guid = Guid.NewGuid().ToString().ToUpper();
            mime_type = "text/plain";
            name = text;
        }

    }
}
