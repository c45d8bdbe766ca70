/*
 * Builds the manifest entries for a device backup. VF() adds fixed home-domain folders and three
 * files taken from the source store, and WF() adds media-domain folders plus one file entry for
 * each item in xj. Entries collect in xk. When the device reports XC, xk is the device's own
 * dictionary; otherwise it is a fresh dictionary whose values, together with a manifest from KAF,
 * go to SAF.VF, and the resulting step runs through UE.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace A
{
	internal partial class GUF : ITK
	{
		public const string xe = "/var/mobile/";

		public const string Z = "/private/var/mobile/";

		private NYF xf;

		private EJL xg;

		private EJL xh;

		private bool xi;

		private string AB;

		private List<YXF> xj;

		private Dictionary<string, MAF> xk;

		/// <summary>
		/// VF(MAF) uses this prefix table: an entry matches only when its AB lies below one of
		/// these keys.
		/// </summary>
		private static Dictionary<string, string> xd = new Dictionary<string, string>
		{
			{
				VZF.I(67949),
				VZF.I(68432)
			},
			{
				VZF.I(68493),
				VZF.I(68530)
			},
			{
				VZF.I(68579),
				VZF.I(68618)
			},
			{
				VZF.I(67998),
				VZF.I(68669)
			}
		};

		public GUF(NYF device, EJL sourceStore, EJL targetStore, List<YXF> items, ZALRELIN.Device.SyncCompletedHandler completed, object state)
			: base(completed, state)
		{
			xf = device;
			xg = sourceStore;
			xh = targetStore;
			xj = items;
			// xi turns on the two-character subfolder layout in aow for major version 10 and
			// later.
			xi = device.VC.I.I.Major >= 10;
			if (device.VC.I.I.Major >= 5)
			{
				this.AB = VZF.I(68049);
			}
			else
			{
				this.AB = VZF.I(68049);
			}
		}

		protected override bool I(object state)
		{
			bool result = false;
			if (xf.XC)
			{
				xk = xf.YB.GB;
				VF();
				WF();
				result = true;
			}
			else
			{
				xk = new Dictionary<string, MAF>();
				VF();
				WF();
				IJL manifest = KAF.I(xf.VC, xg, true);
				result = base.UE(SAF.VF(manifest, xk.Values, true));
			}
			return result;
		}

		private IJL VF(string path)
		{
			return xh.IF(aow(path));
		}

		/// <summary>
		/// When xi is set and the name is longer than 20 characters, its first two characters
		/// become a leading folder: a 40-character name that starts with ab is combined as ab plus
		/// the full name. Shorter or empty names pass through unchanged.
		/// </summary>
		private string aow(string path)
		{
			if (xi && !string.IsNullOrEmpty(path) && path.Length > 20)
			{
				path = Path.Combine(path.Substring(0, 2), path);
			}
			return path;
		}

		private void VF()
		{
			string domain = VZF.I(5658);
			VF(domain, string.Empty, null, (NAF)0, 16841);
			VF(domain, VZF.I(5679), null, (NAF)0, 16841);
			VF(domain, VZF.I(122501), null, (NAF)4, 16832);
			IJL file = xg.IF(ZOK.I(VZF.I(5221), VZF.I(22043), VZF.I(122524)));
			VF(domain, VZF.I(122537), (HJL)file, (NAF)3, true, 33188u);
			file = xg.IF(ZOK.I(VZF.I(5221), VZF.I(22043), VZF.I(122574)));
			// When the file is absent, the handle from VRK.AB is opened and released at once,
			// before the entry for the file is added.
			if (!((JJL)file).FJ)
			{
				using (VRK.AB((YIL)file))
				{
				}
			}
			VF(domain, VZF.I(122595), (HJL)file, (NAF)3, true, 33188u);
			file = xg.IF(ZOK.I(VZF.I(5221), VZF.I(22043), VZF.I(122640)));
			if (!((JJL)file).FJ)
			{
				using (VRK.AB((YIL)file))
				{
				}
			}
			VF(domain, VZF.I(122661), (HJL)file, (NAF)3, true, 33188u);
		}

		private void WF()
		{
			string mediaDomain = VZF.I(68093);
			string homeDomain = VZF.I(5658);
			VF(homeDomain, string.Empty, null, (NAF)0, 16841);
			VF(homeDomain, VZF.I(5679), null, (NAF)0, 16841);
			VF(homeDomain, VZF.I(122501), null, (NAF)4, 16832);
			// With no items, only the home-domain folders are added; the media domain is added
			// only when there is something to place in it.
			if (xj.Count <= 0)
			{
				return;
			}
			VF(homeDomain, VZF.I(122706), null, (NAF)4, 16832u);
			VF(mediaDomain, string.Empty, null, (NAF)0, 16841);
			VF(mediaDomain, VZF.I(5679), null, (NAF)0, 16841);
			VF(mediaDomain, VZF.I(122501), null, (NAF)4, 16832);
			VF(mediaDomain, VZF.I(122741), null, (NAF)4, 16832);
			Dictionary<string, string> createdFolders = new Dictionary<string, string>();
			foreach (YXF item in xj)
			{
				string devicePath = item.LB;
				string sourcePath = item.NHB;
				if (string.IsNullOrEmpty(devicePath) || string.IsNullOrEmpty(sourcePath))
				{
					continue;
				}
				string domain = string.Empty;
				// Strips AB.Length leading characters, capped at one less than the path length so
				// that at least one character remains; for example, a 5-character path loses only
				// 4.
				string relativePath = ZOK.Z(devicePath.Remove(0, Math.Min(AB.Length, devicePath.Length - 1)), ' ');
				// Prefixes are tried in order. A path that matches none keeps an empty domain,
				// which skips folder creation but still adds the file entry.
				if (relativePath.StartsWith(VZF.I(122741), StringComparison.OrdinalIgnoreCase))
				{
					domain = mediaDomain;
				}
				else if (relativePath.StartsWith(VZF.I(68493), StringComparison.OrdinalIgnoreCase))
				{
					domain = homeDomain;
				}
				else if (relativePath.StartsWith(VZF.I(122788), StringComparison.OrdinalIgnoreCase))
				{
					domain = homeDomain;
				}
				else if (relativePath.StartsWith(VZF.I(122825), StringComparison.OrdinalIgnoreCase))
				{
					domain = mediaDomain;
				}
				string folder = Path.GetDirectoryName(relativePath).Replace('\\', '/');
				if (!string.IsNullOrEmpty(folder) && !createdFolders.ContainsKey(folder) && !string.IsNullOrEmpty(domain))
				{
					VF(domain, folder, createdFolders);
				}
				VF(domain, relativePath, (HJL)xg.IF(sourcePath), (NAF)3, false);
			}
		}

		/// <summary>
		/// Adds parent folders first. It recurses upward and records each parent in createdFolders,
		/// so a parent shared by many items is added once; then it adds path itself.
		/// </summary>
		private void VF(string domain, string path, Dictionary<string, string> createdFolders)
		{
			string parent = RPK.FB(RPK.AB(path));
			if (!string.IsNullOrEmpty(parent) && !createdFolders.ContainsKey(parent))
			{
				createdFolders.Add(parent, parent);
				VF(domain, parent, createdFolders);
			}
			VF(domain, path, null, (NAF)4, 16832);
		}

		/// <summary>
		/// Copies source into the mapped target only if the source exists. A failed copy is logged,
		/// and the target is still returned.
		/// </summary>
		private HJL VF(string path, HJL source)
		{
			IJL target = VF(path);
			try
			{
				if (((JJL)source).FJ)
				{
					XRK.I((UJL)source, target, true);
				}
			}
			catch (Exception ex)
			{
				VPK.I(VZF.I(5970), ex);
			}
			return target;
		}

		/// <summary>
		/// Returns true only when AB starts with an xd key but differs from that key, ignoring
		/// case, so the key itself does not match.
		/// </summary>
		protected bool VF(MAF entry)
		{
			if (!string.IsNullOrEmpty(entry.AB))
			{
				using (Dictionary<string, string>.Enumerator enumerator = xd.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<string, string> current = enumerator.Current;
						if (!string.Equals(entry.AB, current.Key, StringComparison.OrdinalIgnoreCase) && entry.AB.StartsWith(current.Key, StringComparison.OrdinalIgnoreCase))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}
