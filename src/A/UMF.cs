/*
 * Keeps the properties of one connected device up to date. Values read from the device connection
 * go partly into fields and partly into a string-keyed dictionary held by the base class, which CI
 * seeds with empty strings. LoadDeviceInfo fills a few basic values once, started lazily by the
 * IOSProductType and ProductID getters. KB builds a task around Sync, which opens one session,
 * reads several value sets, checks them, and then copies identity, locale, carrier, battery and
 * feature data into properties. Sync moves SyncState to 2 on success or 4 on failure; on success
 * or on an exception it increments SyncVersion and then raises WY and passes the result to VY,
 * while its early returns skip both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using A.B;
using ZALRELIN;
using ZALRELIN.Device;
namespace A
{
	/// <summary>
	/// Setters here write into the base's property dictionary, and CopyValue writes there too, so
	/// one key can be set from both paths and the last write wins. For example, the product type
	/// key is set through IOSProductType during Sync and then copied again by CopyValue.
	/// </summary>
	internal class UMF : UHH, WMF
	{
		/// <summary>
		/// Every device read and write here goes through this connection. Its PC member is used as
		/// a bool guard in Sync and as a disposable session elsewhere.
		/// </summary>
		private CNF deviceConnection;

		private Color backplateColor;

		/// <summary>
		/// Set before the reads in LoadDeviceInfo, so the body of that method runs at most once per
		/// instance, even when those reads fail.
		/// </summary>
		private bool deviceInfoLoaded;

		/// <summary>
		/// These feature flags are filled only by Sync, from featureValues, with false as the
		/// default. MediaCategory clears bits based on four of them.
		/// </summary>
		private bool isJailbreak;

		private bool isDevMode;

		private bool isAutoBoot;

		private bool isCamera;

		private bool isiTunes;

		/// <summary>
		/// Holds whole seconds read in Sync; it is zero when the key is absent.
		/// </summary>
		private TimeSpan timeOffset;

		/// <summary>
		/// Starts from the constructor's IU and is then overwritten by LoadDeviceInfo, Sync and the
		/// CustomName setter. An empty value makes CustomName fall back to the base.
		/// </summary>
		private string customName;

		/// <summary>
		/// Null until Sync reads it; nothing else sets it.
		/// </summary>
		private string hardwareModel;

		/// <summary>
		/// Backing field of IOSDeviceCode. Sync overwrites it only with non-empty results.
		/// </summary>
		private string deviceCode;

		/// <summary>
		/// Lower-case two-letter region code, for example "gb" for region GB. Only Sync's language
		/// step sets it.
		/// </summary>
		private string countryCode;

		/// <summary>
		/// Static, so it is built once on first use in LookupCarrierName and shared by every
		/// instance.
		/// </summary>
		private static Dictionary<string, string> carrierNames;

		public UMF(CNF connection, FFE deviceInfo)
			: base((TFE)deviceInfo)
		{
			deviceConnection = connection;
			// Runs after the base constructor, so DR starts at 2 whatever the base chose. BI later
			// replaces it only with a non-zero value.
			base.DR = (UFE)2;
			customName = deviceInfo.IU;
		}

		/// <summary>
		/// Seeds the base property dictionary with 24 keys mapped to empty strings, so getters see
		/// an empty string before Sync runs. Dictionary.Add throws on a key that already exists, so
		/// this must run against a dictionary holding none of these keys.
		/// </summary>
		protected override void CI()
		{
			string[] keys = new string[]
			{
				XNF.I(124224),
				XNF.I(124249),
				XNF.I(124260),
				XNF.I(124271),
				XNF.I(124290),
				XNF.I(124313),
				XNF.I(124336),
				XNF.I(124359),
				XNF.I(124384),
				XNF.I(124411),
				XNF.I(124442),
				XNF.I(124473),
				XNF.I(124490),
				XNF.I(124511),
				XNF.I(124526),
				XNF.I(124549),
				XNF.I(124578),
				XNF.I(124603),
				XNF.I(124626),
				XNF.I(124659),
				XNF.I(124668),
				XNF.I(124677),
				XNF.I(124736),
				XNF.I(124767)
			};
			foreach (string key in keys)
			{
				((Dictionary<string, object>)base.I).Add(key, string.Empty);
			}
		}

		/// <summary>
		/// Fills basic identity values once from the connection, without a full Sync. The
		/// IOSProductType and ProductID getters call it, and it calls GetScreenSize, which reads
		/// IOSProductType again; the flag set at the start of the body turns that nested call into
		/// a no-op.
		/// </summary>
		public void LoadDeviceInfo()
		{
			YEB session = deviceConnection.PC;
			// A null session skips the load without setting the flag, so a later call tries again.
			if (!deviceInfoLoaded && session != null)
			{
				if (session.Z)
				{
					// Set before any read because GetScreenSize below reaches back into this
					// method through IOSProductType. As a result, a failed check below also stops
					// later retries.
					deviceInfoLoaded = true;
					ZEB info = session.I;
					// When this check fails, none of the values below are set.
					if (((AFB)info).I())
					{
						// These setters write into the base property dictionary, so Sync's later
						// CopyValue calls can replace them.
						IOSProductType = info.Z;
						IOSDeviceModel = info.AB;
						customName = info.EB;
						SerialNumber = info.CB;
						// The same version is stored as text in OSVersion and as the object itself
						// in CR.
						base.OSVersion = ((Version)info.I).ToString();
						base.CR = info.I;
						Size size = GetScreenSize();
						// GetScreenSize returns Size.Empty for unknown products. Zero sizes are
						// skipped so that an earlier ScreenSize is kept.
						if (size.Width != 0 && size.Height != 0)
						{
							base.ScreenSize = size;
						}
						base.Model = info.GB;
					}
				}
			}
		}

		/// <summary>
		/// Merges another info record into this one field by field. Empty strings and a zero DR
		/// count as absent and leave the current value.
		/// </summary>
		public override void BI(TFE info)
		{
			if (!string.IsNullOrEmpty(info.LU))
			{
				base.Manufacturer = info.LU;
			}
			if (!string.IsNullOrEmpty(info.MU))
			{
				base.Model = info.MU;
			}
			if (info.DR != 0)
			{
				base.DR = info.DR;
			}
			if (!string.IsNullOrEmpty(info.GU))
			{
				// GU feeds both SerialNumber and UniqueDeviceID.
				SerialNumber = info.GU;
				UniqueDeviceID = info.GU;
			}
		}

		/// <summary>
		/// Maps the product prefix and hardware generation to fixed sizes from a small table.
		/// Returns Size.Empty when the prefix is in neither group.
		/// </summary>
		public Size GetScreenSize()
		{
			if (IOSProductPrefix.StartsWith(XNF.I(124788)))
			{
				return Size.Empty;
			}
			if (IOSProductPrefix.StartsWith(XNF.I(124813)))
			{
				return new Size(240, 320);
			}
			Size empty = Size.Empty;
			// The major is the hardware generation in IOSProductType, e.g. 5 for "Xy5,2".
			string productType = IOSProductType;
			int major = 0;
			// With no comma, or a comma that is not after the prefix, major stays 0 and each
			// switch takes its default branch. TryParse also leaves 0 for non-numeric text.
			int comma = productType.IndexOf(',');
			if (comma > IOSProductPrefix.Length)
				int.TryParse(productType.Substring(IOSProductPrefix.Length, comma - IOSProductPrefix.Length), out major);
			Size item = new Size(320, 480);
			Size item2 = new Size(640, 960);
			Size item3 = new Size(640, 1136);
			Size item4 = new Size(768, 1024);
			Size item5 = new Size(1536, 2048);
			string prefix = IOSProductPrefix;
			// In this group, a product type with major 5 gets 640x1136, major 1 gets 320x480, and
			// major 3 falls to the default of 640x960.
			if (prefix == XNF.I(6281) || prefix == XNF.I(124813))
			{
				switch (major)
				{
				case 1:
				case 2:
					empty = item;
					break;
				case 5:
				case 6:
					empty = item3;
					break;
				default:
					empty = item2;
					break;
				}
			}
			else if (prefix == XNF.I(124822))
			{
				// In this group, majors 3 and 4 get 1536x2048; any other major, including 0, gets
				// 768x1024.
				switch (major)
				{
				case 3:
				case 4:
					empty = item5;
					break;
				default:
					empty = item4;
					break;
				}
			}
			return empty;
		}

		/// <summary>
		/// Builds the sync task, calls FB on it and returns it. CreateSyncTask builds the same task
		/// without calling FB.
		/// </summary>
		public override MMK KB(BKK owner, object state)
		{
			RLK task = CreateSyncTask(owner, state);
			task.FB();
			return task;
		}

		internal RLK CreateSyncTask(BKK owner, object state)
		{
			// Sync is wrapped as the DLK delegate, and the caller's owner and state are passed
			// through.
			return new RLK(new DLK(Sync), (object)null, owner, state);
		}

		/// <summary>
		/// Performs one full read of the device and reports the result. All device reads happen
		/// inside one session before any property is written; the results are then checked and
		/// copied across. The return value and the VY argument both come from whether SyncState
		/// ended at 2.
		/// </summary>
		private bool Sync(RLK task, object state)
		{
			TDB rootResult = default(TDB);
			// Returns false without touching SyncState or raising WY or VY when the connection has
			// no session.
			if (!deviceConnection.PC)
			{
				return false;
			}
			try
			{
				OUK.I(XNF.I(124831), (NUK)2);
				// State 1 marks the read as in progress until it is set to 2 or 4 below.
				base.SyncState = (RJK)1;
				ILJ deviceValues;
				object colorValue;
				ILJ batteryValues;
				ILJ languageValues;
				ILJ featureValues;
				bool hasRoot;
				// The session is disposed at the end of this block, before any value is processed,
				// so everything below works only on the returned value sets.
				using (TFB session = deviceConnection.PC)
				{
					deviceValues = session.Z(string.Empty);
					colorValue = session.Z(string.Empty, XNF.I(124874));
					batteryValues = session.Z(XNF.I(124915));
					languageValues = session.Z(XNF.I(124964));
					featureValues = session.Z(XNF.I(125011));
					// A zero result from this call counts as root access; any other result means
					// no root. Both ThemeAvailable and HasRoot follow it.
					hasRoot = session.Z(XNF.I(4526), false, ref rootResult) == 0;
					ThemeAvailable = hasRoot;
					base.HasRoot = hasRoot;
				}
				if (deviceValues != null)
				{
					// The product type is stored first because the check below needs it.
					IOSProductType = deviceValues.GB(XNF.I(124313), string.Empty);
				}
				// The sync fails if the main values, a product type or a non-empty feature set is
				// missing. This return sits inside the try, so unlike the exception path it
				// neither increments SyncVersion nor raises WY or VY.
				if (deviceValues == null || string.IsNullOrEmpty(IOSProductType) || featureValues == null || ((Dictionary<string, object>)featureValues).Count == 0)
				{
					OUK.Z(XNF.I(125058), (NUK)16);
					base.SyncState = (RJK)4;
					return false;
				}
				// This is the same key the CustomName setter writes to the device.
				string name = deviceValues.GB(XNF.I(125099), string.Empty);
				customName = name;
				SerialNumber = deviceValues.GB(XNF.I(124578), string.Empty);
				base.PhoneNumber = deviceValues.GB(XNF.I(124526), string.Empty);
				base.WiFiAddress = deviceValues.GB(XNF.I(124603), string.Empty);
				base.IMEI = deviceValues.GB(XNF.I(125120), string.Empty);
				base.IMSI = deviceValues.GB(XNF.I(125193), string.Empty);
				base.Bootloader = deviceValues.GB(XNF.I(124411), string.Empty);
				base.Baseband = deviceValues.GB(XNF.I(125268), string.Empty);
				base.FirmwareVersion = deviceValues.GB(XNF.I(124411), string.Empty);
				ProductVersion = deviceValues.GB(XNF.I(125299), string.Empty);
				UniqueDeviceID = deviceValues.GB(XNF.I(124549), string.Empty);
				IOSDeviceModel = deviceValues.GB(XNF.I(124290), string.Empty);
				IOSDeviceModel = deviceValues.GB(XNF.I(124290), string.Empty);
				hardwareModel = deviceValues.GB(XNF.I(124359), string.Empty);
				AppSigAvailable = deviceValues.DB(XNF.I(125322), false);
				UnitType = deviceValues.DB(XNF.I(125357), true);
				base.TimeZone = deviceValues.GB(XNF.I(125396), string.Empty);
				// The value is taken as whole seconds; for example, 3600 gives a one-hour offset.
				timeOffset = TimeSpan.FromSeconds(deviceValues.EB(XNF.I(125413), 0));
				object value;
				// OSVersion gets the raw text even when it does not parse. Version needs at least
				// a major and a minor part, so text such as "7" throws; the empty catch swallows
				// that and CR keeps its previous value.
				if (((Dictionary<string, object>)deviceValues).TryGetValue(XNF.I(125456), out value))
				{
					string text = value.ToString();
					base.OSVersion = text;
					try
					{
						base.CR = new Version(text);
					}
					catch
					{
					}
				}
				string deviceCodeValue = string.Empty;
				// VCB.I returns the model and may fill deviceCodeValue through ref. IOSDeviceCode
				// changes only when that value came back non-empty, so an earlier code survives an
				// empty result.
				if (!string.IsNullOrEmpty(IOSProductType))
				{
					base.Model = VCB.I(IOSProductType, ref deviceCodeValue);
				}
				if (!string.IsNullOrEmpty(deviceCodeValue))
				{
					IOSDeviceCode = deviceCodeValue;
				}
				// Each CopyValue copies one key when the device sent it and otherwise leaves the
				// seeded or earlier value. Some of these keys also feed the typed properties
				// above, so the raw device object overwrites what those setters stored under the
				// same key.
				Dictionary<string, object> properties = (Dictionary<string, object>)base.I;
				CopyValue(deviceValues, properties, XNF.I(125485));
				CopyValue(deviceValues, properties, XNF.I(124313));
				CopyValue(deviceValues, properties, XNF.I(124549));
				CopyValue(deviceValues, properties, XNF.I(124336));
				CopyValue(deviceValues, properties, XNF.I(124359));
				CopyValue(deviceValues, properties, XNF.I(124384));
				CopyValue(deviceValues, properties, XNF.I(125299));
				CopyValue(deviceValues, properties, XNF.I(125502));
				CopyValue(deviceValues, properties, XNF.I(124442));
				CopyValue(deviceValues, properties, XNF.I(124603));
				CopyValue(deviceValues, properties, XNF.I(124626));
				CopyValue(deviceValues, properties, XNF.I(124411));
				CopyValue(deviceValues, properties, XNF.I(125523));
				CopyValue(deviceValues, properties, XNF.I(125554));
				CopyValue(deviceValues, properties, XNF.I(124677));
				CopyValue(deviceValues, properties, XNF.I(124736));
				CopyValue(deviceValues, properties, XNF.I(125609));
				CopyValue(deviceValues, properties, XNF.I(125664));
				CopyValue(deviceValues, properties, XNF.I(124526));
				CopyValue(deviceValues, properties, XNF.I(125322));
				CopyValue(deviceValues, properties, XNF.I(125719));
				CopyValue(deviceValues, properties, XNF.I(125746));
				CopyValue(deviceValues, properties, XNF.I(125777));
				CopyValue(deviceValues, properties, XNF.I(125796));
				CopyValue(deviceValues, properties, XNF.I(125396));
				CopyValue(deviceValues, properties, XNF.I(125413));
				CopyValue(deviceValues, properties, XNF.I(125839));
				CopyValue(deviceValues, properties, XNF.I(125864));
				CopyValue(deviceValues, properties, XNF.I(125895));
				// YUF.I turns the color value into text for ColorTranslator.FromHtml. One specific
				// text is skipped, and text that FromHtml cannot parse is logged while
				// BackplateColor keeps its old value.
				if (colorValue != null)
				{
					string htmlColor = YUF.I(colorValue);
					if (!string.IsNullOrEmpty(htmlColor))
					{
						if (!string.Equals(htmlColor, XNF.I(125932)))
						{
							try
							{
								BackplateColor = ColorTranslator.FromHtml(htmlColor);
							}
							catch (Exception ex)
							{
								OUK.Z(XNF.I(125947), ex);
							}
						}
					}
				}
				// Carriers are first taken from the main value set. A second session is opened to
				// ask for them directly only when that gives null.
				GLJ carriers = NOF.I((object)deviceValues.AB(XNF.I(126016), DOF.I));
				if (carriers == null)
				{
					using (TFB carrierSession = deviceConnection.PC)
					{
						JLJ carrierValues = carrierSession.Z(string.Empty, XNF.I(126016));
						if (carrierValues != null)
						{
							carriers = carrierValues.I;
						}
					}
				}
				if (carriers != null)
				{
					// Only the first carrier entry is used. Its id goes to LookupCarrierName,
					// which returns null for an id not in the table, so Carrier can become null.
					if (((ArrayList)carriers).Count > 0)
					{
						ILJ carrier = JOF.I(((ArrayList)carriers)[0]);
						if (carrier != null)
						{
							string carrierId = carrier.GB(XNF.I(271), string.Empty);
							if (!string.IsNullOrEmpty(carrierId))
							{
								base.Carrier = LookupCarrierName(carrierId);
							}
						}
					}
				}
				// Country is resolved in this order: a fixed answer for one specific locale; else
				// the device locale as a culture name; else a culture whose ISO language code
				// matches; else a split of the locale into language and region; and finally the
				// region of whichever culture was chosen.
				if (languageValues != null)
				{
					base.Language = languageValues.GB(XNF.I(126061), string.Empty);
					string locale = languageValues.GB(XNF.I(126078), string.Empty);
					if (string.Equals(locale, XNF.I(126091), StringComparison.OrdinalIgnoreCase))
					{
						countryCode = XNF.I(126102);
						base.Country = XNF.I(126107);
					}
					else
					{
						CultureInfo currentCulture = CultureInfo.CurrentCulture;
						try
						{
							if (locale != null)
							{
								// Device locales use underscores, so "en_US" becomes "en-US",
								// which GetCultureInfo accepts. A null locale reaches
								// GetCultureInfo unchanged, and the exception it raises leads into
								// the catch below.
								locale = locale.Replace('_', '-');
							}
							currentCulture = CultureInfo.GetCultureInfo(locale);
						}
						catch (Exception)
						{
							// Fallback scan: a locale such as "eng" is not a culture name, but it
							// matches a culture whose three-letter ISO language name is "eng". The
							// first match wins.
							currentCulture = DWF.I;
							CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
							for (int i = 0; i < cultures.Length; i++)
							{
								CultureInfo candidate = cultures[i];
								if (string.Equals(candidate.TwoLetterISOLanguageName, locale, StringComparison.InvariantCultureIgnoreCase) || string.Equals(candidate.ThreeLetterISOLanguageName, locale, StringComparison.InvariantCultureIgnoreCase))
								{
									currentCulture = candidate;
									break;
								}
							}
							// Runs only when neither DWF.I nor the scan produced a culture.
							if (currentCulture == null)
							{
								try
								{
									// "en-GB" gives culture "en" and region GB. For a three-part
									// name such as "zh-Hans-CN", the region is the last part, CN.
									string[] array = locale.Split(new char[] { '-' });
									if (array.Length >= 2)
									{
										currentCulture = CultureInfo.GetCultureInfo(array[0]);
										// A region part that RegionInfo rejects throws, and the
										// catch then resets the culture to the current one without
										// setting Country.
										RegionInfo region = new RegionInfo(array[array.Length - 1]);
										if (region != null)
										{
											base.Country = region.NativeName;
											countryCode = region.TwoLetterISORegionName.ToLower();
										}
									}
								}
								catch (Exception)
								{
									currentCulture = CultureInfo.CurrentCulture;
								}
							}
						}
						// Fills Country only when no earlier step, and no earlier sync, has set
						// it. RegionInfo rejects the LCID of a neutral culture such as "en"; that
						// is logged and Country stays empty.
						if (string.IsNullOrEmpty(base.Country))
						{
							try
							{
								RegionInfo cultureRegion = new RegionInfo(currentCulture.LCID);
								if (cultureRegion != null)
								{
									base.Country = cultureRegion.NativeName;
									countryCode = cultureRegion.TwoLetterISORegionName.ToLower();
								}
							}
							catch (Exception ex2)
							{
								OUK.I(XNF.I(126160), ex2);
							}
						}
					}
					CopyValue(languageValues, properties, XNF.I(126209));
				}
				// Each battery key is optional. The first flag maps true to status 1 and false to
				// 3; the second is read after it and can only override with 4 when true, so the
				// order matters. Values are cast to bool, so a non-bool value throws and fails the
				// whole sync through the outer catch.
				if (batteryValues != null)
				{
					object batteryValue;
					if (((Dictionary<string, object>)batteryValues).TryGetValue(XNF.I(126226), out batteryValue))
					{
						base.BatteryLevel = CPF.I(batteryValue.ToString(), XNF.I(126271));
					}
					if (((Dictionary<string, object>)batteryValues).TryGetValue(XNF.I(126274), out batteryValue))
					{
						base.BatteryStatus = ((!(bool)batteryValue) ? ((NIH)3) : ((NIH)1));
					}
					if (((Dictionary<string, object>)batteryValues).TryGetValue(XNF.I(126309), out batteryValue))
					{
						base.BatteryStatus = (((bool)batteryValue) ? ((NIH)4) : base.BatteryStatus);
					}
				}
				if (featureValues != null)
				{
					isJailbreak = featureValues.DB(XNF.I(126334), false);
					isDevMode = featureValues.DB(XNF.I(126371), false);
					isAutoBoot = featureValues.DB(XNF.I(126410), false);
					isCamera = featureValues.DB(XNF.I(126443), false);
					isiTunes = featureValues.DB(XNF.I(126488), false);
					ProductID = featureValues.GB(XNF.I(126523), string.Empty);
					// Size is a struct, so a copy is edited and assigned back. A missing width or
					// height keeps the current dimension, such as one set by LoadDeviceInfo.
					Size screenSize = base.ScreenSize;
					screenSize.Width = featureValues.EB(XNF.I(126556), screenSize.Width);
					screenSize.Height = featureValues.EB(XNF.I(126579), screenSize.Height);
					base.ScreenSize = screenSize;
				}
				// SyncVersion is incremented before the state turns to 2.
				base.SyncVersion++;
				base.SyncState = (RJK)2;
				OUK.I(XNF.I(126604), (NUK)2);
			}
			catch (Exception ex3)
			{
				// Any exception after the state became 1 ends here. The sync counts as failed with
				// state 4 and then flows on to the notifications below.
				OUK.Z(XNF.I(125058), ex3);
				base.SyncVersion++;
				base.SyncState = (RJK)4;
			}
			// Success is judged from SyncState alone, so the normal path and the exception path
			// both reach WY and VY with the matching result.
			bool succeeded = base.SyncState == (RJK)2;
			WY(EventArgs.Empty);
			VY(((TLK)task).UF(succeeded));
			return succeeded;
		}

		/// <summary>
		/// Copies a value under the same key on both sides.
		/// </summary>
		private void CopyValue(ILJ source, Dictionary<string, object> target, string key)
		{
			CopyValue(source, target, key, key);
		}

		/// <summary>
		/// An absent source key leaves the target untouched rather than removing or blanking its
		/// entry. A present key overwrites the target, even with a null value.
		/// </summary>
		private void CopyValue(ILJ source, Dictionary<string, object> target, string sourceKey, string targetKey)
		{
			if (((Dictionary<string, object>)source).TryGetValue(sourceKey, out var value))
			{
				target[targetKey] = value;
			}
		}

		/// <summary>
		/// Writes only non-empty strings, so null and "" leave an existing entry as it is.
		/// </summary>
		private void SetIfNotEmpty(Dictionary<string, object> target, string key, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				target[key] = value;
			}
		}

		public override string CustomName
		{
			get
			{
				// An empty field falls back to the base value.
				if (string.IsNullOrEmpty(customName))
				{
					return base.CustomName;
				}
				return customName;
			}
			set
			{
				// Empty values and the current name are ignored, so no device write happens for
				// them. Otherwise the name is stored locally and in the base, then written to the
				// device under the same key Sync reads it from. WY is raised inside the session's
				// using block.
				if (!string.IsNullOrEmpty(value) && !(value == customName))
				{
					customName = value;
					base.CustomName = value;
					using (TFB session = deviceConnection.PC.I)
					{
						session.Z(string.Empty, XNF.I(125099), value);
						WY(EventArgs.Empty);
					}
				}
			}
		}

		public MediaCategoryType MediaCategory
		{
			get
			{
				// Starts from 8067, whose set bits are 4096, 2048, 1024, 512, 256, 128, 2 and 1,
				// and clears one bit per missing feature: dev mode clears 4096, auto boot 256,
				// camera 1024 and iTunes 128, because -4097 is ~4096 and so on. With all four
				// flags false, the result is 8067 minus 5504, which is 2563.
				MediaCategoryType mediaCategoryType = (MediaCategoryType)8067;
				if (!IsDevMode)
				{
					mediaCategoryType &= (MediaCategoryType)(-4097);
				}
				if (!IsAutoBoot)
				{
					mediaCategoryType &= (MediaCategoryType)(-257);
				}
				if (!IsCamera)
				{
					mediaCategoryType &= (MediaCategoryType)(-1025);
				}
				if (!IsiTunes)
				{
					mediaCategoryType &= (MediaCategoryType)(-129);
				}
				return mediaCategoryType;
			}
		}

		public string DeviceID => UniqueDeviceID;

		public string HardwareModel
		{
			get
			{
				return hardwareModel;
			}
		}

		/// <summary>
		/// Follows the same fallback rules as CustomName.
		/// </summary>
		public string DeviceName
		{
			get
			{
				return CustomName;
			}
		}

		public string IOSDeviceCode
		{
			get
			{
				return deviceCode;
			}
			set
			{
				deviceCode = value;
			}
		}

		public VMF IOSModel
		{
			get
			{
				// Compares the lower-cased model text with four fixed strings. Any other text,
				// including the empty seed value, gives VMF.I.
				string text = IOSDeviceModel.ToLower();
				if (text == XNF.I(126643))
				{
					return VMF.Z;
				}
				if (text == XNF.I(126656))
				{
					return VMF.BB;
				}
				if (text == XNF.I(126665))
				{
					return VMF.AB;
				}
				if (text == XNF.I(126674))
				{
					return VMF.CB;
				}
				return VMF.I;
			}
		}

		public string IOSDeviceModel
		{
			get
			{
				// The setter stores under a key that CI seeds, so the model reads as empty before
				// any sync.
				return base.HZ(XNF.I(124290), string.Empty);
			}
			set
			{
				((Dictionary<string, object>)base.I)[XNF.I(124290)] = value;
			}
		}

		public string IOSProductType
		{
			get
			{
				// Starts the one-time LoadDeviceInfo before reading, so the first read may talk to
				// the device. This is also the nested call that LoadDeviceInfo's flag guards
				// against.
				LoadDeviceInfo();
				return base.HZ(XNF.I(124313), string.Empty);
			}
			set
			{
				((Dictionary<string, object>)base.I)[XNF.I(124313)] = value;
			}
		}

		public string IOSProductPrefix
		{
			get
			{
				string text = string.Empty;
				string iOSProductType = IOSProductType;
				// Returns the text before the first digit, for example "Xy" for "Xy5,2". The loop
				// stops one character short of the end, so a digit only in the last position, or
				// no digit at all, gives an empty prefix.
				for (int i = 0; i < iOSProductType.Length - 1; i++)
				{
					if (char.IsNumber(iOSProductType[i]))
					{
						text = iOSProductType.Substring(0, i);
						break;
					}
				}
				return text;
			}
		}

		public string UniqueDeviceID
		{
			get
			{
				// BI, Sync and CopyValue all write this same key.
				return base.HZ(XNF.I(124549), string.Empty);
			}
			set
			{
				((Dictionary<string, object>)base.I)[XNF.I(124549)] = value;
			}
		}

		public string ProductVersion
		{
			get
			{
				return base.HZ(XNF.I(125299), string.Empty);
			}
			set
			{
				((Dictionary<string, object>)base.I)[XNF.I(125299)] = value;
			}
		}

		public Color BackplateColor
		{
			get
			{
				// Holds the default Color until Sync parses a color; only Sync sets it.
				return backplateColor;
			}
			private set
			{
				backplateColor = value;
			}
		}

		/// <summary>
		/// Read through the connection on every access, unlike IsJailbreak, which returns the flag
		/// captured at the last sync.
		/// </summary>
		public bool IsJailbroken => deviceConnection.PC.I.Z;

		public bool IsJailbreak
		{
			get
			{
				return isJailbreak;
			}
		}

		public bool IsDevMode
		{
			get
			{
				return isDevMode;
			}
		}

		public bool IsAutoBoot
		{
			get
			{
				return isAutoBoot;
			}
		}

		public bool IsCamera
		{
			get
			{
				return isCamera;
			}
		}

		public bool IsiTunes
		{
			get
			{
				return isiTunes;
			}
		}

		public bool ThemeAvailable
		{
			get
			{
				// Sync sets this from the root check; the getter defaults to false when the key is
				// absent.
				return base.IZ(XNF.I(126681), false);
			}
			set
			{
				((Dictionary<string, object>)base.I)[XNF.I(126681)] = value;
			}
		}

		public bool AppSigAvailable
		{
			get
			{
				// Each read fetches a fresh value from the connection and writes it over whatever
				// Sync stored under this key.
				bool available = deviceConnection.PC.I.DB;
				((Dictionary<string, object>)base.I)[XNF.I(125322)] = available;
				return available;
			}
			set
			{
				((Dictionary<string, object>)base.I)[XNF.I(125322)] = value;
			}
		}

		public bool UnitType
		{
			get
			{
				// Sync reads this with a default of true, while this getter falls back to false
				// when the key is missing.
				return base.IZ(XNF.I(125357), false);
			}
			set
			{
				((Dictionary<string, object>)base.I)[XNF.I(125357)] = value;
			}
		}

		public string ProductID
		{
			get
			{
				// Like IOSProductType, this first starts LoadDeviceInfo; the value itself is set
				// only by Sync from the feature set.
				LoadDeviceInfo();
				return base.HZ(XNF.I(126523), string.Empty);
			}
			set
			{
				((Dictionary<string, object>)base.I)[XNF.I(126523)] = value;
			}
		}

		public string SystemName
		{
			get
			{
				// Has no setter; only the empty seed in CI and CopyValue in Sync fill it.
				return base.HZ(XNF.I(124336), string.Empty);
			}
		}

		public TimeSpan TimeOffset
		{
			get
			{
				return timeOffset;
			}
		}

		/// <summary>
		/// Null until Sync's language step sets it.
		/// </summary>
		public string CountryCode => countryCode;

		/// <summary>
		/// Builds the id-to-name table on the first call with a non-empty id, then looks the id up.
		/// Several ids share the same name value. The collection initializer calls Add, which
		/// throws on a repeated key.
		/// </summary>
		private string LookupCarrierName(string carrierId)
		{
			if (!string.IsNullOrEmpty(carrierId) && carrierNames == null)
			{
				carrierNames = new Dictionary<string, string>
				{
					{ XNF.I(126704), XNF.I(126737) },
					{ XNF.I(126744), XNF.I(126777) },
					{ XNF.I(126786), XNF.I(126821) },
					{ XNF.I(126830), XNF.I(126869) },
					{ XNF.I(126882), XNF.I(126937) },
					{ XNF.I(126944), XNF.I(126993) },
					{ XNF.I(127016), XNF.I(127051) },
					{ XNF.I(127060), XNF.I(127111) },
					{ XNF.I(127124), XNF.I(127169) },
					{ XNF.I(127188), XNF.I(127231) },
					{ XNF.I(127264), XNF.I(127299) },
					{ XNF.I(127308), XNF.I(127341) },
					{ XNF.I(127348), XNF.I(127381) },
					{ XNF.I(127388), XNF.I(127419) },
					{ XNF.I(127426), XNF.I(127457) },
					{ XNF.I(127470), XNF.I(127501) },
					{ XNF.I(127516), XNF.I(127547) },
					{ XNF.I(127556), XNF.I(127597) },
					{ XNF.I(127620), XNF.I(127659) },
					{ XNF.I(127672), XNF.I(127709) },
					{ XNF.I(127722), XNF.I(127763) },
					{ XNF.I(127778), XNF.I(127763) },
					{ XNF.I(127819), XNF.I(127872) },
					{ XNF.I(127887), XNF.I(127938) },
					{ XNF.I(127947), XNF.I(127990) },
					{ XNF.I(127999), XNF.I(128036) },
					{ XNF.I(128067), XNF.I(128104) },
					{ XNF.I(128129), XNF.I(128166) },
					{ XNF.I(128177), XNF.I(128214) },
					{ XNF.I(128247), XNF.I(128284) },
					{ XNF.I(128317), XNF.I(128354) },
					{ XNF.I(128385), XNF.I(128422) },
					{ XNF.I(128451), XNF.I(128166) },
					{ XNF.I(128488), XNF.I(128525) },
					{ XNF.I(128556), XNF.I(128593) },
					{ XNF.I(128610), XNF.I(128647) },
					{ XNF.I(128668), XNF.I(128705) },
					{ XNF.I(128740), XNF.I(128777) },
					{ XNF.I(128806), XNF.I(128843) },
					{ XNF.I(128860), XNF.I(128897) },
					{ XNF.I(128924), XNF.I(128166) },
					{ XNF.I(128963), XNF.I(129002) },
					{ XNF.I(129015), XNF.I(129056) },
					{ XNF.I(129071), XNF.I(129118) },
					{ XNF.I(129133), XNF.I(129166) },
					{ XNF.I(129173), XNF.I(129208) },
					{ XNF.I(129217), XNF.I(129258) },
					{ XNF.I(129273), XNF.I(129306) },
					{ XNF.I(129313), XNF.I(129356) },
					{ XNF.I(129375), XNF.I(129418) },
					{ XNF.I(129435), XNF.I(129478) },
					{ XNF.I(129495), XNF.I(129542) },
					{ XNF.I(129551), XNF.I(129586) },
					{ XNF.I(129595), XNF.I(129630) },
					{ XNF.I(129639), XNF.I(129672) },
					{ XNF.I(129679), XNF.I(129712) },
					{ XNF.I(129719), XNF.I(129756) },
					{ XNF.I(129767), XNF.I(129816) },
					{ XNF.I(129841), XNF.I(129886) },
					{ XNF.I(129905), XNF.I(129950) },
					{ XNF.I(129953), XNF.I(129998) },
					{ XNF.I(130007), XNF.I(129950) },
					{ XNF.I(130052), XNF.I(130097) },
					{ XNF.I(130116), XNF.I(130161) },
					{ XNF.I(130172), XNF.I(130217) },
					{ XNF.I(130232), XNF.I(130277) },
					{ XNF.I(130286), XNF.I(130331) },
					{ XNF.I(130342), XNF.I(130375) },
					{ XNF.I(130394), XNF.I(130435) },
					{ XNF.I(130450), XNF.I(130485) },
					{ XNF.I(130494), XNF.I(130543) },
					{ XNF.I(130564), XNF.I(130597) },
					{ XNF.I(130610), XNF.I(130643) },
					{ XNF.I(130648), XNF.I(130681) },
					{ XNF.I(130688), XNF.I(130727) },
					{ XNF.I(130740), XNF.I(130773) },
					{ XNF.I(130780), XNF.I(130813) },
					{ XNF.I(130820), XNF.I(130853) },
					{ XNF.I(130860), XNF.I(130893) },
					{ XNF.I(130930), XNF.I(130967) },
					{ XNF.I(130978), XNF.I(131019) },
					{ XNF.I(131034), XNF.I(131075) },
					{ XNF.I(131090), XNF.I(131129) },
					{ XNF.I(131142), XNF.I(131177) },
					{ XNF.I(131198), XNF.I(131243) },
					{ XNF.I(131268), XNF.I(131311) },
					{ XNF.I(131328), XNF.I(131367) },
					{ XNF.I(131380), XNF.I(131421) },
					{ XNF.I(131428), XNF.I(131475) },
					{ XNF.I(131508), XNF.I(131549) },
					{ XNF.I(131560), XNF.I(131607) },
					{ XNF.I(131612), XNF.I(131655) },
					{ XNF.I(131666), XNF.I(131607) },
					{ XNF.I(131697), XNF.I(131728) },
					{ XNF.I(131743), XNF.I(131607) },
					{ XNF.I(131774), XNF.I(131833) },
					{ XNF.I(131872), XNF.I(131921) },
					{ XNF.I(131960), XNF.I(131999) },
					{ XNF.I(132004), XNF.I(131999) },
					{ XNF.I(132035), XNF.I(132076) },
					{ XNF.I(132091), XNF.I(132124) },
					{ XNF.I(132153), XNF.I(132200) },
					{ XNF.I(132223), XNF.I(132264) },
					{ XNF.I(132279), XNF.I(132330) },
					{ XNF.I(132357), XNF.I(132394) },
					{ XNF.I(132405), XNF.I(132452) },
					{ XNF.I(132479), XNF.I(132532) },
					{ XNF.I(132545), XNF.I(132584) },
					{ XNF.I(132613), XNF.I(132652) },
					{ XNF.I(132683), XNF.I(132722) },
					{ XNF.I(132765), XNF.I(132804) },
					{ XNF.I(132817), XNF.I(132856) },
					{ XNF.I(132893), XNF.I(132932) },
					{ XNF.I(132963), XNF.I(133002) },
					{ XNF.I(133037), XNF.I(133076) },
					{ XNF.I(133103), XNF.I(133142) },
					{ XNF.I(133169), XNF.I(133208) },
					{ XNF.I(133235), XNF.I(133274) },
					{ XNF.I(133301), XNF.I(133340) },
					{ XNF.I(133365), XNF.I(132804) },
					{ XNF.I(133404), XNF.I(133443) },
					{ XNF.I(133472), XNF.I(133511) },
					{ XNF.I(133546), XNF.I(133585) },
					{ XNF.I(133608), XNF.I(133647) },
					{ XNF.I(133676), XNF.I(133715) },
					{ XNF.I(133748), XNF.I(133787) },
					{ XNF.I(133812), XNF.I(132804) },
					{ XNF.I(133851), XNF.I(132804) },
					{ XNF.I(133890), XNF.I(133929) },
					{ XNF.I(133958), XNF.I(133997) },
					{ XNF.I(134026), XNF.I(134065) },
					{ XNF.I(134096), XNF.I(134135) },
					{ XNF.I(134164), XNF.I(134203) },
					{ XNF.I(134232), XNF.I(134271) },
					{ XNF.I(134298), XNF.I(134337) },
					{ XNF.I(134342), XNF.I(134387) },
					{ XNF.I(134406), XNF.I(134449) },
					{ XNF.I(134466), XNF.I(134507) },
					{ XNF.I(134522), XNF.I(134557) },
					{ XNF.I(134566), XNF.I(134603) },
					{ XNF.I(134614), XNF.I(134653) },
					{ XNF.I(134666), XNF.I(134707) },
					{ XNF.I(134738), XNF.I(134771) },
					{ XNF.I(134778), XNF.I(134811) },
					{ XNF.I(134832), XNF.I(134865) },
					{ XNF.I(134872), XNF.I(134913) },
					{ XNF.I(134928), XNF.I(134975) },
					{ XNF.I(134996), XNF.I(135037) },
					{ XNF.I(135052), XNF.I(135095) },
					{ XNF.I(135108), XNF.I(135151) },
					{ XNF.I(135168), XNF.I(135205) },
					{ XNF.I(135216), XNF.I(135259) },
					{ XNF.I(135280), XNF.I(135319) },
					{ XNF.I(135332), XNF.I(135379) },
					{ XNF.I(135386), XNF.I(135425) },
					{ XNF.I(135438), XNF.I(132532) },
					{ XNF.I(135491), XNF.I(135532) },
					{ XNF.I(135547), XNF.I(135588) },
					{ XNF.I(135603), XNF.I(135646) },
					{ XNF.I(135663), XNF.I(135696) },
					{ XNF.I(135703), XNF.I(135742) },
					{ XNF.I(135749), XNF.I(135742) },
					{ XNF.I(135782), XNF.I(135815) },
					{ XNF.I(135822), XNF.I(135873) },
					{ XNF.I(135894), XNF.I(135935) },
					{ XNF.I(135952), XNF.I(135993) },
					{ XNF.I(136014), XNF.I(136055) },
					{ XNF.I(136068), XNF.I(136109) },
					{ XNF.I(136132), XNF.I(136173) },
					{ XNF.I(136188), XNF.I(136229) },
					{ XNF.I(136252), XNF.I(136293) },
					{ XNF.I(136314), XNF.I(136355) },
					{ XNF.I(136378), XNF.I(136419) },
					{ XNF.I(136442), XNF.I(136483) },
					{ XNF.I(136506), XNF.I(136547) },
					{ XNF.I(136570), XNF.I(136173) },
					{ XNF.I(136611), XNF.I(136652) },
					{ XNF.I(136673), XNF.I(134337) },
					{ XNF.I(136714), XNF.I(136765) },
					{ XNF.I(136776), XNF.I(136813) },
					{ XNF.I(136824), XNF.I(136863) },
					{ XNF.I(136876), XNF.I(136913) },
					{ XNF.I(136930), XNF.I(136967) },
					{ XNF.I(136978), XNF.I(137033) },
					{ XNF.I(137046), XNF.I(137087) },
					{ XNF.I(137108), XNF.I(137155) },
					{ XNF.I(137172), XNF.I(137213) },
					{ XNF.I(137228), XNF.I(137269) },
					{ XNF.I(137290), XNF.I(137331) },
					{ XNF.I(137346), XNF.I(137331) },
					{ XNF.I(137387), XNF.I(137424) },
					{ XNF.I(137435), XNF.I(137424) },
					{ XNF.I(137472), XNF.I(137517) },
					{ XNF.I(137536), XNF.I(137577) },
					{ XNF.I(137592), XNF.I(137641) },
					{ XNF.I(137652), XNF.I(137689) },
					{ XNF.I(137700), XNF.I(137735) },
					{ XNF.I(137744), XNF.I(137779) },
					{ XNF.I(137798), XNF.I(137735) },
					{ XNF.I(137833), XNF.I(137868) },
					{ XNF.I(137885), XNF.I(137735) },
					{ XNF.I(137920), XNF.I(137735) },
					{ XNF.I(137955), XNF.I(137998) },
					{ XNF.I(138005), XNF.I(138042) },
					{ XNF.I(138055), XNF.I(138090) },
					{ XNF.I(138099), XNF.I(138158) },
					{ XNF.I(138173), XNF.I(138216) },
					{ XNF.I(138233), XNF.I(138272) },
					{ XNF.I(138281), XNF.I(124511) },
					{ XNF.I(138316), XNF.I(138349) },
					{ XNF.I(138384), XNF.I(138433) },
					{ XNF.I(138456), XNF.I(138497) },
					{ XNF.I(138512), XNF.I(138557) },
					{ XNF.I(138572), XNF.I(138617) },
					{ XNF.I(138636), XNF.I(132532) },
					{ XNF.I(138675), XNF.I(138710) },
					{ XNF.I(138719), XNF.I(138710) },
					{ XNF.I(138754), XNF.I(138811) },
					{ XNF.I(138824), XNF.I(138867) },
					{ XNF.I(138882), XNF.I(138925) },
					{ XNF.I(138936), XNF.I(138979) },
					{ XNF.I(139002), XNF.I(139045) },
					{ XNF.I(139062), XNF.I(139105) },
					{ XNF.I(139116), XNF.I(139159) },
					{ XNF.I(139170), XNF.I(139213) },
					{ XNF.I(139236), XNF.I(139279) },
					{ XNF.I(139302), XNF.I(139345) },
					{ XNF.I(139374), XNF.I(139417) },
					{ XNF.I(139440), XNF.I(139483) },
					{ XNF.I(139498), XNF.I(139541) },
					{ XNF.I(139552), XNF.I(139595) },
					{ XNF.I(139610), XNF.I(139653) },
					{ XNF.I(139662), XNF.I(139705) },
					{ XNF.I(139728), XNF.I(139771) },
					{ XNF.I(139782), XNF.I(139825) },
					{ XNF.I(139848), XNF.I(139891) },
					{ XNF.I(139914), XNF.I(139957) },
					{ XNF.I(139972), XNF.I(140005) },
					{ XNF.I(140012), XNF.I(140047) },
					{ XNF.I(140062), XNF.I(140093) },
					{ XNF.I(140098), XNF.I(140135) },
					{ XNF.I(140146), XNF.I(140181) },
					{ XNF.I(140196), XNF.I(140231) },
					{ XNF.I(140246), XNF.I(140281) },
					{ XNF.I(140296), XNF.I(140331) },
					{ XNF.I(140346), XNF.I(140395) },
					{ XNF.I(140410), XNF.I(140453) },
					{ XNF.I(140468), XNF.I(140503) },
					{ XNF.I(140512), XNF.I(140543) },
					{ XNF.I(140548), XNF.I(140585) },
					{ XNF.I(140596), XNF.I(140653) },
					{ XNF.I(140666), XNF.I(140709) },
					{ XNF.I(140726), XNF.I(140769) },
					{ XNF.I(140774), XNF.I(140817) },
					{ XNF.I(140834), XNF.I(140877) },
					{ XNF.I(140884), XNF.I(140927) },
					{ XNF.I(140944), XNF.I(140983) },
					{ XNF.I(140996), XNF.I(141037) },
					{ XNF.I(141052), XNF.I(137155) },
					{ XNF.I(141095), XNF.I(137155) },
					{ XNF.I(141138), XNF.I(137155) },
					{ XNF.I(141181), XNF.I(137155) },
					{ XNF.I(141224), XNF.I(137155) },
					{ XNF.I(141267), XNF.I(137155) },
					{ XNF.I(141310), XNF.I(137155) },
					{ XNF.I(141353), XNF.I(137155) },
					{ XNF.I(141396), XNF.I(137155) },
					{ XNF.I(141439), XNF.I(137155) },
					{ XNF.I(141482), XNF.I(137155) },
					{ XNF.I(141525), XNF.I(137155) },
					{ XNF.I(141568), XNF.I(137155) },
					{ XNF.I(141611), XNF.I(141650) },
					{ XNF.I(141663), XNF.I(141698) }
				};
			}
			// TryGetValue leaves value null on a miss, and that null becomes the returned carrier
			// name.
			carrierNames.TryGetValue(carrierId, out var value);
			return value;
		}

		/// <summary>
		/// Read through the connection on every access; nothing is cached.
		/// </summary>
		public bool HaveCopyright => deviceConnection.PC.I.CB;
	}
}
