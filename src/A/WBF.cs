/*
 * An attendee entry whose data is kept in the nested VBF: a random id and the two strings passed
 * to the constructor.
 */
using System;
using ZALRELIN.Device;

using ZALRELIN.Device.IOS.Calendars;


namespace A
{
    internal class WBF : VVD<WBF.VBF>, JKH, XVD, ANH
    {
        public WBF(string idStr, string r)
        {
            // The id comes from a Random seeded with a new Guid's hash.
            this.AQ.I = new Random(Guid.NewGuid().GetHashCode()).Next();
            this.AQ.av = idStr;
            this.AQ.Z = r;
        }
        /// <summary>
        /// Read-only, because the id is fixed when the entry is created.
        /// </summary>
        public int WC
        {
            get
            {
                return this.AQ.I;
            }
        }

        public string GE
        {
            get
            {
                return this.AQ.av;
            }
            set
            {
                this.AQ.av = value;
            }
        }

        public string HE
        {
            get
            {
                return this.AQ.Z;
            }
            set
            {
                this.AQ.Z = value;
            }
        }
        /// <summary>
        /// A plain holder for the id (I) and the two strings (av and Z).
        /// </summary>
        public class VBF : WVD
        {
            public int I;
            public string av;
            public string Z;
        }
    }

}
