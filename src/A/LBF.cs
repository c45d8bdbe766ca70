/*
 * Task that enriches existing FBF entries with details read from the device through a KCB session.
 * It reads responses until a marker or the task's YF flag stops it, and merges each response into
 * entries matched by identifier. zq decides whether an identifier counts as a system application,
 * and GetKnownSize supplies a fallback n value for such entries when the device reports none.
 * KnownSizes and SystemAppIds are filled once by the static constructor.
 */
using System;
using System.Collections.Generic;


namespace A
{
	internal class LBF : RLK
	{
		private FBF applications;

		/// <summary>
		/// Looked up by GetKnownSize only, with exact-key (case-sensitive) lookup.
		/// </summary>
		private static Dictionary<string, long> KnownSizes;

		/// <summary>
		/// Matched case-insensitively by zq; repeated values in the array do not change the
		/// outcome.
		/// </summary>
		private static readonly string[] SystemAppIds;

		public LBF(FBF applications, BKK callback, object state) : base(callback, state)
		{
			this.applications = applications;
		}

		static LBF()
		{
			KnownSizes = new Dictionary<string, long>
			{
				{ XNF.I(739), 1038090L },
				{ XNF.I(782), 5872025L },
				{ XNF.I(831), 11534336L },
				{ XNF.I(878), 253952L },
				{ XNF.I(933), 487424L },
				{ XNF.I(974), 753664L },
				{ XNF.I(1003), 188416L },
				{ XNF.I(1038), 2537553L },
				{ XNF.I(1079), 1457520L },
				{ XNF.I(1120), 2799697L },
				{ XNF.I(1153), 10380902L },
				{ XNF.I(1190), 2799697L },
				{ XNF.I(1227), 479232L },
				{ XNF.I(1266), 1237319L },
				{ XNF.I(1305), 503808L },
				{ XNF.I(1356), 249856L },
				{ XNF.I(1389), 25899827L },
				{ XNF.I(1424), 7769948L },
				{ XNF.I(1453), 1048576L },
				{ XNF.I(1486), 663552L },
				{ XNF.I(1519), 1048576L },
				{ XNF.I(1558), 7161774L },
				{ XNF.I(1601), 225280L },
				{ XNF.I(1638), 487424L },
				{ XNF.I(1681), 1572864L },
				{ XNF.I(1714), 49073356L },
				{ XNF.I(1747), 1142947L },
				{ XNF.I(1784), 9667870L },
				{ XNF.I(1827), 4771020L },
				{ XNF.I(1872), 2705326L },
				{ XNF.I(1915), 2485125L },
				{ XNF.I(1956), 638976L },
				{ XNF.I(1987), 503808L },
				{ XNF.I(2030), 28626124L },
				{ XNF.I(2073), 28626124L },
				{ XNF.I(2112), 28626124L },
				{ XNF.I(2141), 28626124L }
			};
			SystemAppIds = new string[]
			{
				XNF.I(1638), XNF.I(2176), XNF.I(1827), XNF.I(1038), XNF.I(2237),
				XNF.I(1558), XNF.I(2266), XNF.I(1079), XNF.I(1003), XNF.I(2329),
				XNF.I(1266), XNF.I(2394), XNF.I(933), XNF.I(2447), XNF.I(1356),
				XNF.I(1915), XNF.I(2482), XNF.I(2519), XNF.I(2572), XNF.I(1747),
				XNF.I(2617), XNF.I(1784), XNF.I(2656), XNF.I(2739), XNF.I(878),
				XNF.I(2788), XNF.I(739), XNF.I(2869), XNF.I(1872), XNF.I(1227),
				XNF.I(1486), XNF.I(2916), XNF.I(2949), XNF.I(1519), XNF.I(2984),
				XNF.I(3031), XNF.I(1424), XNF.I(3112), XNF.I(1389), XNF.I(3161),
				XNF.I(3196), XNF.I(3251), XNF.I(1453), XNF.I(1305), XNF.I(3332),
				XNF.I(1956), XNF.I(3375), XNF.I(1601), XNF.I(1190), XNF.I(3410),
				XNF.I(3489), XNF.I(3530), XNF.I(3565), XNF.I(3614), XNF.I(3669),
				XNF.I(3768), XNF.I(3768), XNF.I(3489), XNF.I(3530), XNF.I(3823),
				XNF.I(3858), XNF.I(3885), XNF.I(3924), XNF.I(3985), XNF.I(4036),
				XNF.I(4095), XNF.I(1987), XNF.I(3614), XNF.I(4126), XNF.I(1714),
				XNF.I(1681), XNF.I(1153), XNF.I(4175), XNF.I(974), XNF.I(1120),
				XNF.I(4220), XNF.I(831), XNF.I(782), XNF.I(2141), XNF.I(1987),
				XNF.I(2030), XNF.I(2073), XNF.I(2112), XNF.I(4253), XNF.I(4328)
			};
		}

		protected override bool I(object state)
		{
			ILJ response = null;
			using (KCB browser = new KCB(applications.Owner.GZ.PC))
			{
				// Returns true even if the session could not be opened or sent no responses.
				if (((RFB)browser).AB() && browser.DB())
				{
					while (((RFB)browser).DB(ref response))
					{
						// The loop stops when YF turns false or when a response's XNF.I(559) value
						// equals the XNF.I(572) marker, ignoring case; that marker response itself
						// is not merged.
						if (!base.YF || string.Equals(response.GB(XNF.I(559), string.Empty), XNF.I(572), StringComparison.OrdinalIgnoreCase))
						{
							break;
						}
						MergeApplications(response);
					}
				}
			}
			return true;
		}

		private void MergeApplications(ILJ response)
		{
			// The lookup is rebuilt for every response so it reflects the current list. Entries
			// with an empty HC are skipped, and when two entries share an HC the later one wins.
			Dictionary<string, HBF> byIdentifier = new Dictionary<string, HBF>();
			foreach (UJH item in (IEnumerable<UJH>)applications)
			{
				HBF application = ZNF.I(item);
				if (!string.IsNullOrEmpty(application.HC))
				{
					byIdentifier[application.HC] = application;
				}
			}
			GLJ list = response.CB(XNF.I(589), IOF.I);
			foreach (object value in list)
			{
				ILJ info = JOF.I(value);
				if (info == null)
				{
					continue;
				}
				string identifier = info.I(XNF.I(271));
				if (string.IsNullOrEmpty(identifier))
				{
					continue;
				}
				HBF existing;
				// Identifiers not already in the list are ignored; this method never adds entries.
				if (!byIdentifier.TryGetValue(identifier, out existing))
				{
					continue;
				}
				// Updates are made between RT and TT, and YQ is called afterwards for each matched
				// entry.
				existing.RT();
				HBF.GBF data = existing.AQ;
				// Identifier f and name Z are filled only when empty, so values from MBF or JBF
				// win; AB, m, n and FB are always replaced.
				if (string.IsNullOrEmpty(data.f))
				{
					data.f = identifier;
				}
				if (string.IsNullOrEmpty(data.Z))
				{
					data.Z = info.I(XNF.I(308));
				}
				data.AB = info.I(XNF.I(612));
				data.m = info.HB(XNF.I(621), 0L);
				data.n = info.HB(XNF.I(654), 0L);
				data.FB = info.I(XNF.I(347));
				// FB falls back to the XNF.I(400) value when the first one is empty or lacks the
				// XNF.I(685) substring.
				if (string.IsNullOrEmpty(data.FB) || !data.FB.Contains(XNF.I(685)))
				{
					data.FB = info.I(XNF.I(400));
				}
				// A zq match adds the System flag and replaces an n of zero or less with
				// GetKnownSize. Otherwise, an AB starting with XNF.I(688) adds System or Internal
				// depending on the identifier's prefix, and NBF removes Internal entries through a
				// separate path.
				if (zq(identifier))
				{
					data.p |= YJH.System;
					if (data.n <= 0L)
					{
						data.n = GetKnownSize(identifier);
					}
				}
				else if (data.AB.StartsWith(XNF.I(688)))
				{
					if (identifier.StartsWith(XNF.I(715), StringComparison.OrdinalIgnoreCase))
					{
						data.p |= YJH.System;
					}
					else
					{
						data.p |= YJH.Internal;
					}
				}
				existing.TT();
				existing.YQ();
			}
		}

		private static long GetKnownSize(string identifier)
		{
			long size;
			if (!KnownSizes.TryGetValue(identifier, out size))
			{
				// Unknown identifiers get 2485125, the same value stored under one table key; a
				// non-system entry never reaches this fallback.
				size = 2485125L;
			}
			return size;
		}

		/// <summary>
		/// Null or empty gives false. Any identifier containing XNF.I(736) after lowercasing, or
		/// shorter than 4 characters (for example "abc"), gives true. Otherwise it needs an exact
		/// case-insensitive match in SystemAppIds.
		/// </summary>
		public static bool zq(string identifier)
		{
			bool result = false;
			if (!string.IsNullOrEmpty(identifier))
			{
				if (identifier.ToLower().Contains(XNF.I(736)) || identifier.Length < 4)
				{
					return true;
				}
				foreach (string systemId in SystemAppIds)
				{
					if (string.Equals(identifier, systemId, StringComparison.OrdinalIgnoreCase))
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}
	}
}
