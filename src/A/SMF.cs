/*
 * Holds the settings of one source: id, name, tag, kind, an enabled flag and a note. QMF and RMF
 * read its id, name and tag when they are built.
 */
namespace A
{
	internal class SMF : CAI
	{
		protected string I;

		protected string Z;

		protected int fr;
		private int id;
		private DAI kind;
		private bool enabled;
		private string note;

		public SMF()
		{
		}

		/// <summary>
		/// Only this constructor sets enabled to true; the parameterless one leaves it false.
		/// </summary>
		public SMF(int id, string name, string tag, DAI kind)
		{
			this.id = id;
			this.I = name;
			this.Z = tag;
			this.kind = kind;
			enabled = true;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so reference fields such as kind are shared with
		/// the original.
		/// </summary>
		public virtual object LG()
		{
			SMF ret = (SMF)MemberwiseClone();
			return ret;
		}

        public int NHB
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

		public string BE
		{
			get
			{
				return I;
			}
			set
			{
				I = value;
			}
		}

		public string UI
		{
			get
			{
				return Z;
			}
			set
			{
				Z = value;
			}
		}

		public DAI VI
		{
			get
			{
				return kind;
			}
			set
			{
				kind = value;
			}
		}

		/// <summary>
		/// Read-only here; fr is protected and has no setter in this class.
		/// </summary>
		public int OHB
		{
			get
			{
				return fr;
			}
		}

		public bool WI
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

        public string Note
        {
            get
            {
                return note;
            }
            set
            {
                note = value;
            }
        }
    }
}
