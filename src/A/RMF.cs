/*
 * Wraps an IPF record in RMF, an entry with a name and a list of members stored as strings. The
 * constructors take source id, MG and NG from the device's SMF when one is present. QI resolves
 * members by parsing each string as an integer and looking it up through device.KQ.OD. AB and AF
 * build an OQF for this object and hand it to the device, as QMF does.
 */
using System.Collections.Generic;

namespace A
{
	internal class RMF : GTB<IPF>, BAI, FWH, RBI, GZH, GHK
	{
		private SLF device;

		private int sortIndex;

		private int sourceId;
		private int state;

		internal RMF(SLF device)
		{
			this.device = device;
			SMF s = device.YT.NHB;
			if (s != null)
			{
				sourceId = s.NHB;
				MG = s.BE;
				NG = s.UI;
			}
		}

		internal RMF(SLF device, string name) : this(device)
		{
			BT.name = name;
		}

		/// <summary>
		/// MG and NG are written after BT is set, so the device's source values replace those held
		/// in the given record.
		/// </summary>
		internal RMF(SLF device, IPF record)
		{
			this.device = device;
			BT = record;
			SMF s = device.YT.NHB;
			if (s != null)
			{
				this.sourceId = s.NHB;
				MG = s.BE;
				NG = s.UI;
			}
		}

		/// <summary>
		/// The copy keeps name, id, sort index, MG and NG. Members and state are not copied, and
		/// sourceId is read from the device again.
		/// </summary>
		public object LG()
		{
			RMF r = new RMF(device, BE);
			r.TB = TB;
			r.SI = sortIndex;
			r.MG = MG;
			r.NG = NG;
			return r;
		}

		public AGK AB(ZALRELIN.Device.SyncItemCompletedHandler handler, object userState)
		{
			ITK i = AF(handler, userState);
			this.device.OHB(i);
			return i;
		}

        public ITK AF(ZALRELIN.Device.SyncItemCompletedHandler handler, object userState)
		{
			return new OQF(this, handler, userState);
		}

		public SLF IGB
		{
			get
			{
				return device;
			}
		}

        internal int State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        public string NHB
		{
			get
			{
				return ((HPF)BT).Z;
			}
		}

        public System.Collections.Generic.List<string> Members
        {
            get
            {
                return BT.members;
            }
        }

        /// <summary>
        /// For example, members "4" and "9" give OD(4) and then OD(9). int.Parse throws on a
        /// non-numeric member, and null Members gives an empty array.
        /// </summary>
        public PZH[] QI
        {
            get
            {
                List<PZH> ret = new List<PZH>();
                if (Members != null)
                {
                    foreach (string i in Members)
                    {
                        ret.Add((PZH)this.device.KQ.OD(int.Parse(i)));
                    }
                }
                return ret.ToArray();
            }
        }

		public int TB
		{
			get
			{
				return ((HPF)BT).I;
			}
			set
			{
				((HPF)BT).I = value;
			}
		}

		public string BE
		{
			get
			{
				return BT.name;
			}
			set
			{
				BT.name = value;
			}
		}

		public string RI
		{
			get
			{
				return BT.I;
			}
			set
			{
				BT.I = value;
			}
		}

		public string MG
		{
			get
			{
				return BT.Z;
			}
			set
			{
				BT.Z = value;
			}
		}

		public string NG
		{
			get
			{
				return BT.AB;
			}
			set
			{
				BT.AB = value;
			}
		}

		public int SI
		{
			get
			{
				return sortIndex;
			}
			set
			{
				sortIndex = value;
			}
		}

        public int OHB
        {
            get
            {
                return sourceId;
            }
            set
            {
                sourceId = value;
            }
        }
    }
}
