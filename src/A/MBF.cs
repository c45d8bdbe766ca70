/*
 * Task that creates FBF entries from the device's icon layout, read through a WCB session. The
 * layout is a list of pages, each a list of entries, and folder entries hold further pages, so
 * AddPages and AddIcon recurse into each other. Each qualifying entry becomes a new HBF with its
 * identifier, version, name, date, System or User flag and icon bytes.
 */
using System;


namespace A
{
	internal class MBF : RLK
	{
		private FBF applications;

		public MBF(FBF applications, BKK callback, object state) : base(callback, state)
		{
			this.applications = applications;
		}

		protected override bool I(object state)
		{
			GLJ iconState = null;
			using (WCB springboard = new WCB(applications.Owner.GZ.PC))
			{
				// Returns true even when the session or layout read fails, leaving the list empty
				// for LBF.
				if (((RFB)springboard).AB() && ((RFB)springboard).DB(ref iconState))
				{
					AddPages(springboard, iconState);
				}
			}
			return true;
		}

		private void AddPages(WCB springboard, GLJ pages)
		{
			foreach (object page in pages)
			{
				// Pages and entries that do not convert (NOF.I or JOF.I returning null) are
				// skipped.
				GLJ icons = NOF.I(page);
				if (icons != null)
				{
					foreach (object icon in icons)
					{
						ILJ entry = JOF.I(icon);
						if (entry != null)
						{
							AddIcon(springboard, entry);
						}
					}
				}
			}
		}

		private void AddIcon(WCB springboard, ILJ entry)
		{
			GLJ folder = entry.CB(XNF.I(4357), IOF.I);
			// A folder is handled only through its nested pages; the folder entry itself never
			// becomes an application.
			if (folder != null)
			{
				AddPages(springboard, folder);
				return;
			}
			string identifier = entry.GB(XNF.I(4376), string.Empty);
			// The XNF.I(4409) key is used when the first identifier is empty or lacks the
			// XNF.I(685) substring.
			if (string.IsNullOrEmpty(identifier) || !identifier.Contains(XNF.I(685)))
			{
				identifier = entry.GB(XNF.I(4409), string.Empty);
			}
			// An entry is added only when it has an identifier and an empty XNF.I(4444) value.
			if (!string.IsNullOrEmpty(identifier) && string.IsNullOrEmpty(entry.GB(XNF.I(4444), string.Empty)))
			{
				HBF application = new HBF(applications.Owner);
				HBF.GBF data = application.AQ;
				data.f = identifier;
				data.FB = entry.GB(XNF.I(244), string.Empty);
				data.Z = entry.GB(XNF.I(4465), string.Empty);
				data.r = entry.JB(XNF.I(4488), DateTime.MinValue);
				if (LBF.zq(data.f))
				{
					data.p |= YJH.System;
				}
				else
				{
					data.p |= YJH.User;
				}
				// One extra request per entry; a failed request leaves the LOF.I default.
				data.g = GetIcon(springboard, data.f);
				// ListAdd is used here, while FBF.JB uses Add; YQ is called once the entry is in
				// the list.
				applications.ListAdd(application);
				application.YQ();
			}
		}

		private byte[] GetIcon(WCB springboard, string identifier)
		{
			byte[] icon = LOF.I;
			ILJ response = null;
			// Queries only when EB is set and the request for this identifier is accepted; a
			// missing icon key yields MOF.I(0).
			if (((RFB)springboard).EB && springboard.DB(identifier))
			{
				if (((RFB)springboard).DB(ref response) && response != null)
				{
					icon = response.KB(XNF.I(4511), MOF.I(0));
				}
			}
			return icon;
		}
	}
}
