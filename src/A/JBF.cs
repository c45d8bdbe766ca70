/*
 * Task that installs a package on a device. It first reads the package's metadata into the owning
 * HBF's record, then uploads the file under a unique name in a staging folder, runs an XAB install
 * on it and removes the uploaded copy. ReadPackage searches the package for a metadata entry by
 * exact name, or an info entry by suffix, and reads an icon entry; ReadMetadata and ReadInfo parse
 * those entries with the same steps but different keys.
 */
using System;
using System.IO;


namespace A
{
	internal class JBF : RLK
	{
		private HBF application;

		private ZYJ package;

		public JBF(HBF application, ZYJ package, BKK callback, object state) : base(callback, state)
		{
			this.application = application;
			this.package = package;
		}

		protected override bool I(object state)
		{
			bool result = false;
			// Nothing runs unless the package reports IB; the task then returns false.
			if (((XXJ)package).IB)
			{
				base.CE(XNF.I(60), TNK.None);
				// Metadata reading is reported as its own step with a 0.1 share, but result is
				// overwritten by the upload below, so an unreadable package does not stop the
				// install.
				result = ReadPackage(package);
				base.DE(XNF.I(60), TNK.None, 0.1, 0d, result ? RMK.Succeeded : RMK.Failed);
				YEB connection = application.Owner.GZ.PC;
				string stagingFolder = XNF.I(81);
				if (!connection.I.HB(stagingFolder))
				{
					connection.I.IB(stagingFolder);
				}
				string baseName = YTK.BB(NYJ.I(package));
				string separator = XNF.I(110);
				// The current DateTime.Now.Ticks value is appended after a separator, so repeated
				// installs of one package get different remote names; the extension is then set to
				// NYJ.Z(package).
				string fileName = Path.ChangeExtension(COF.I(baseName, separator, DateTime.Now.Ticks.ToString()), NYJ.Z(package));
				string remotePath = YTK.AB(stagingFolder, fileName);
				RLK upload = connection.I.EB(remotePath, package, (BKK)null, DOF.I);
				// Upload and install each take a 0.4 share; the install runs only if the upload
				// succeeded.
				result = base.KE((MMK)upload, 0.4);
				if (result)
				{
					XAB install = new XAB(connection, remotePath, (BKK)null, DOF.I);
					result = base.KE((MMK)install, 0.4);
				}
				// The uploaded file is deleted if it still exists, whether the install succeeded
				// or not.
				if (connection.I.GB(remotePath))
				{
					connection.I.DB(remotePath);
				}
			}
			return result;
		}

		private void ReadMetadata(Stream stream, HBF.GBF data)
		{
			ILJ plist = ILJ.I(stream);
			if (plist != null)
			{
				data.f = plist.Z(XNF.I(113), string.Empty);
				data.Z = plist.Z(XNF.I(160), string.Empty);
				string shortVersion = plist.Z(XNF.I(195), string.Empty);
				string version = plist.GB(XNF.I(244), string.Empty);
				data.FB = shortVersion;
				// If version is not an integer, TryParse leaves j at 0.
				int.TryParse(version, out data.j);
				// The short version is preferred; an empty one falls back to the full version
				// string.
				if (string.IsNullOrEmpty(shortVersion))
				{
					data.FB = version;
				}
			}
		}

		private void ReadInfo(Stream stream, HBF.GBF data)
		{
			ILJ plist = ILJ.I(stream);
			if (plist != null)
			{
				data.f = plist.Z(XNF.I(271), string.Empty);
				data.Z = plist.Z(XNF.I(308), string.Empty);
				string shortVersion = plist.Z(XNF.I(347), string.Empty);
				string version = plist.GB(XNF.I(400), string.Empty);
				data.FB = shortVersion;
				int.TryParse(version, out data.j);
				if (string.IsNullOrEmpty(shortVersion))
				{
					data.FB = version;
				}
			}
		}

		private int FindEntry(JAN archive, string suffix)
		{
			// Linear scan by suffix, ignoring case; returns the first match, or -1 when nothing
			// matches.
			for (int index = 0; index < archive.AB; index++)
			{
				if (archive[index].I.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
				{
					return index;
				}
			}
			return -1;
		}

		private bool ReadPackage(ZYJ file)
		{
			bool result = false;
			try
			{
				using (Stream stream = YYJ.HC(file.PB(FileOptions.RandomAccess), true))
				{
					using (JAN archive = new JAN(stream))
					{
						// Writes straight into the application's live record AQ, so its values
						// change even if the install later fails.
						HBF.GBF data = application.AQ;
						data.EB(NYJ.I(file));
						// The file's MB value becomes the size field n; LBF may later overwrite it
						// from device data.
						data.n = ((YXJ)file).MB;
						int index = archive.AB(XNF.I(431), true);
						if (index >= 0)
						{
							using (Stream entry = archive.AB((long)index))
							{
								ReadMetadata(entry, data);
							}
							// result is true once either the metadata entry or the info entry has
							// been found and parsed; the exact-name lookup is tried first.
							result = true;
						}
						else
						{
							index = FindEntry(archive, XNF.I(472));
							if (index >= 0)
							{
								using (Stream entry = archive.AB((long)index))
								{
									ReadInfo(entry, data);
								}
								result = true;
							}
						}
						// The icon entry is optional and does not affect result.
						index = archive.AB(XNF.I(493), true);
						if (index >= 0)
						{
							using (Stream entry = archive.AB((long)index))
							{
								data.g = FYJ.I(entry, (int)entry.Length);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and swallowed. result keeps whatever value it had, so a
				// failure while reading the icon after metadata was found still returns true.
				OUK.I(XNF.I(520), ex);
			}
			return result;
		}
	}
}
