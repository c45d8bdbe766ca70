/*
 * Maps SMS data between paths on an iOS device and files in a local folder tree. It picks an SMS
 * database reader by the device's major version, and creates local folders for message attachments
 * and parts while building the matching device-side paths. It also finds existing part and
 * attachment files under a backup root, and adds or strips a number prefix chosen by a key. The
 * static constructor fills the prefix table before any member runs. The Prepare methods create
 * folders and return paths through out parameters, while the TryGet methods only compute paths and
 * report whether their folder or prefix matched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace DorreRex
{
	internal static class IosHelper
	{
		public const string MobilePath = "/var/mobile/";
		public const string LibraryPath = "/var/mobile/Library/";
		public const string SmsPath = "/var/mobile/Library/SMS/";
		public const string SmsAttachmentPath = "/var/mobile/Library/SMS/Attachments/";
		public const string SmsPartsPath = "/var/mobile/Library/SMS/Parts/";
		public const string SmsDbBackUpPath = "/../";
		public const string SmsDbPath = "/../Library/SMS/sms.db";
		public const string SmsDbShmPath = "/../Library/SMS/sms.db-shm";
		public const string SmsDbWalPath = "/../Library/SMS/sms.db-wal";
		public const string SafeModePath = "/../Library/SMS/EmergencyAlerts/PriorAlerts.plist";
		private const string SmsDbName = "sms.db";
		private const string SmsPreviewLeftName = "-preview-left.jpg";
		private const string SmsPreviewRightName = "-preview-right.jpg";
		private const string SmsPreviewLeftV2Name = "-preview_v2-l@2x~iphone.png";
		private const string SmsPreviewRightV2Name = "-preview_v2-r@2x~iphone.png";
		private const string SmsPreviewLeftExt = "jpg";
		private const string SmsPreviewRightExt = "png";
		public const char SmsSubMessageChar = '\uFFFC';
		/// <summary>
		/// Prefix table read only by UpdatePrefix; lookups upper-case the incoming key, so an entry
		/// can match only if its key is stored upper-case.
		/// </summary>
		private static Dictionary<string, string> prefixByKey;
		/// <summary>
		/// Dictionary.Add throws on a duplicate key, which would make the type initializer fail and
		/// every later use of this class throw. Two entries sharing one value, as the last two do,
		/// is allowed.
		/// </summary>
		static IosHelper()
		{
			prefixByKey = new Dictionary<string, string>();
			prefixByKey.Add(XNF.I(102083), XNF.I(102088));
			prefixByKey.Add(XNF.I(102097), XNF.I(102102));
			prefixByKey.Add(XNF.I(102111), XNF.I(102116));
			prefixByKey.Add(XNF.I(102125), XNF.I(102130));
			prefixByKey.Add(XNF.I(102139), XNF.I(102144));
			prefixByKey.Add(XNF.I(102153), XNF.I(102158));
			prefixByKey.Add(XNF.I(102167), XNF.I(102172));
			prefixByKey.Add(XNF.I(102181), XNF.I(102186));
			prefixByKey.Add(XNF.I(102193), XNF.I(102198));
			prefixByKey.Add(XNF.I(102205), XNF.I(102210));
			prefixByKey.Add(XNF.I(102217), XNF.I(102222));
			prefixByKey.Add(XNF.I(102229), XNF.I(102234));
			prefixByKey.Add(XNF.I(102241), XNF.I(102246));
			prefixByKey.Add(XNF.I(102253), XNF.I(102258));
			prefixByKey.Add(XNF.I(102265), XNF.I(102270));
			prefixByKey.Add(XNF.I(102277), XNF.I(102282));
			prefixByKey.Add(XNF.I(102289), XNF.I(102294));
			prefixByKey.Add(XNF.I(102301), XNF.I(102306));
			prefixByKey.Add(XNF.I(102313), XNF.I(102318));
			prefixByKey.Add(XNF.I(102325), XNF.I(102330));
			prefixByKey.Add(XNF.I(102337), XNF.I(102342));
			prefixByKey.Add(XNF.I(102349), XNF.I(102354));
			prefixByKey.Add(XNF.I(102361), XNF.I(102366));
			prefixByKey.Add(XNF.I(102373), XNF.I(102378));
			prefixByKey.Add(XNF.I(102385), XNF.I(102390));
			prefixByKey.Add(XNF.I(102397), XNF.I(102402));
			prefixByKey.Add(XNF.I(102409), XNF.I(102414));
			prefixByKey.Add(XNF.I(102421), XNF.I(102426));
			prefixByKey.Add(XNF.I(102431), XNF.I(102426));
		}
		public static WHF CreateSmsReader(YEB device, string databasePath)
		{
			return IosHelper.CreateSmsReader(device, databasePath, true);
		}
		/// <summary>
		/// Dispatches on Version.Major: 6 or higher gets ZIF, the only reader given the option
		/// flag; exactly 5 gets MIF; anything lower gets AKF. For example, 7.1 goes to ZIF and 4.3
		/// to AKF.
		/// </summary>
		public static WHF CreateSmsReader(YEB device, string databasePath, bool option)
		{
			WHF reader;
			Version version = device.I.I;
			if (version.Major >= 6)
			{
				reader = new ZIF(version, databasePath, option);
			}
			else
			{
				if (version.Major == 5)
				{
					reader = new MIF(version, databasePath);
				}
				else
				{
					reader = new AKF(version, databasePath);
				}
			}
			return reader;
		}
		public static void GetSmsFolders(YEB device, string rootFolder, out string deviceFolder, out string libraryFolder, out string smsFolder)
		{
			// Each folder is built from the one before it, so the SMS folder always lies inside
			// the library folder, which lies inside the device folder.
			deviceFolder = YTK.I(BKF.I, device.I, rootFolder);
			libraryFolder = YTK.I(deviceFolder, XNF.I(63109));
			smsFolder = YTK.I(libraryFolder, XNF.I(100077));
		}
		/// <summary>
		/// Creates a per-message local folder, picks a file name not already taken there, and
		/// returns that local path. The out parameters give the matching device path, the device
		/// preview path and the local preview path.
		/// </summary>
		public static string PrepareAttachmentPaths(YEB device, NMF message, string fileName, out string devicePath, out string devicePreviewPath, out string localPreviewPath)
		{
			string folder = YTK.Z(BKF.I, device.I, XNF.I(4581), XNF.I(63109), XNF.I(101520));
			folder = YTK.I(folder, message.GZ);
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			string name = Path.GetFileNameWithoutExtension(fileName);
			string extension = Path.GetExtension(fileName);
			char[] dot = GOF.I(1);
			dot[0] = '.';
			string ext = extension.TrimStart(dot);
			// Long names are cut before any uniqueness check. For example,
			// "holiday_photos_from_summer.jpeg" keeps the name "holiday_photos_from_" (20
			// characters) and the extension "jpeg"; a file name with no extension gives an empty
			// ext.
			if (name.Length > 20)
			{
				name = name.Substring(0, 20);
			}
			if (ext.Length > 10)
			{
				ext = ext.Substring(0, 10);
			}
			string uniqueName = COF.I(name, XNF.I(685), ext);
			string localPath = Path.Combine(folder, uniqueName);
			int counter = 0;
			// Keeps reformatting the name with an increasing counter until the combined local path
			// does not exist yet.
			while (File.Exists(localPath))
			{
				counter++;
				NumberFormatInfo format = NumberFormatInfo.InvariantInfo;
				string pattern = XNF.I(17346);
				object[] args = DPF.I(2);
				args[0] = name;
				args[1] = counter;
				name = string.Format(format, pattern, args);
				uniqueName = COF.I(name, XNF.I(685), ext);
				localPath = Path.Combine(folder, uniqueName);
			}
			// The preview name is built from the name as it stands after the loop, so a renamed
			// file gets a preview with the same name, and the suffix depends on whether XN equals
			// WOH.Incoming.
			string previewName;
			if (message.XN == WOH.Incoming)
			{
				previewName = CPF.I(name, XNF.I(101543));
			}
			else
			{
				previewName = CPF.I(name, XNF.I(101598));
			}
			localPreviewPath = YTK.I(folder, previewName);
			// Device paths are joined with YTK.AB under a fixed root and the message's GZ, while
			// local paths are joined with YTK.I and Path.Combine.
			devicePreviewPath = YTK.AB(YTK.AB(XNF.I(101653), message.GZ), previewName);
			devicePath = YTK.AB(YTK.AB(XNF.I(101653), message.GZ), uniqueName);
			return localPath;
		}
		/// <summary>
		/// Unlike the attachment version, this neither checks for an existing file nor changes the
		/// name: the name comes only from message id, part id and extension. It also writes a new
		/// JC and LC onto the part it is given.
		/// </summary>
		public static string PreparePartPaths(YEB device, NMF message, OMF part, string fileName, out string devicePath, out string devicePreviewPath, out string localPreviewPath)
		{
			int messageId = message.WC;
			int partId = part.GZ;
			string folder = YTK.Z(BKF.I, device.I, XNF.I(4581), XNF.I(63109), XNF.I(101726));
			NumberFormatInfo format = NumberFormatInfo.InvariantInfo;
			object[] groupArgs = DPF.I(1);
			// Groups folders by the low byte of ZN and then the low four bits of the message id.
			// For example, ZN 300 gives 44 and message id 37 gives 5.
			groupArgs[0] = message.ZN & 255;
			folder = YTK.I(folder, string.Format(format, XNF.I(101737), groupArgs));
			object[] subArgs = DPF.I(1);
			subArgs[0] = messageId & 15;
			string subFolder = string.Format(format, XNF.I(101750), subArgs);
			folder = YTK.I(folder, subFolder);
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			string extension = Path.GetExtension(fileName);
			char[] dot = GOF.I(1);
			dot[0] = '.';
			string ext = extension.TrimStart(dot);
			object[] nameArgs = DPF.I(3);
			nameArgs[0] = messageId;
			nameArgs[1] = partId;
			nameArgs[2] = ext;
			fileName = string.Format(format, XNF.I(101763), nameArgs);
			object[] contentArgs = DPF.I(2);
			// Random.Next(9999) returns 0 to 9998, so JC varies between calls even for the same
			// part.
			contentArgs[0] = new Random(Guid.NewGuid().GetHashCode()).Next(9999);
			contentArgs[1] = ext;
			part.JC = string.Format(format, XNF.I(101786), contentArgs);
			part.LC = ext;
			object[] previewArgs = DPF.I(2);
			previewArgs[0] = messageId;
			previewArgs[1] = partId;
			string previewName = string.Format(format, XNF.I(101815), previewArgs);
			string localPath = YTK.I(folder, fileName);
			localPreviewPath = YTK.I(folder, previewName);
			devicePreviewPath = YTK.AB(XNF.I(101653), previewName);
			devicePath = YTK.AB(XNF.I(101653), fileName);
			return localPath;
		}
		/// <summary>
		/// Rebuilds the same folder masks and the same part and preview name patterns as
		/// PreparePartPaths, so a part written there is found here. Returns false with empty paths
		/// and isIncoming false when the folder is missing. The extension is only read, not
		/// changed.
		/// </summary>
		public static bool TryGetPartPaths(NMF message, string partsRoot, string fileName, int partIndex, int partId, out string localPath, out string localPreviewPath, ref string extension, out bool isIncoming)
		{
			localPath = string.Empty;
			localPreviewPath = string.Empty;
			isIncoming = false;
			int messageId = message.WC;
			NumberFormatInfo format = NumberFormatInfo.InvariantInfo;
			object[] folderArgs = DPF.I(2);
			folderArgs[0] = message.ZN & 255;
			folderArgs[1] = messageId & 15;
			DirectoryInfo folder = new DirectoryInfo(Path.Combine(partsRoot, string.Format(format, XNF.I(101846), folderArgs)));
			if (folder.Exists)
			{
				object[] nameArgs = DPF.I(3);
				nameArgs[0] = messageId;
				nameArgs[1] = partId;
				nameArgs[2] = extension;
				string partName = string.Format(format, XNF.I(101763), nameArgs);
				object[] previewArgs = DPF.I(2);
				previewArgs[0] = messageId;
				previewArgs[1] = partId;
				string previewName = string.Format(format, XNF.I(101815), previewArgs);
				localPath = YTK.I(folder.FullName, partName);
				localPreviewPath = YTK.I(folder.FullName, previewName);
				isIncoming = (message.XN == WOH.Incoming);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Replaces a leading prefix, matched ignoring case, with another root; any other path
		/// comes back unchanged. A null path throws.
		/// </summary>
		public static string ToDevicePath(string path)
		{
			if (path.StartsWith(XNF.I(53297), StringComparison.InvariantCultureIgnoreCase))
			{
				return YTK.AB(XNF.I(101885), path.Substring(XNF.I(53297).Length));
			}
			return path;
		}
		/// <summary>
		/// Returns true as soon as the path starts with the expected prefix, whether or not the
		/// files exist. On false, both paths are empty, while extension and usedFallbackPreview are
		/// still set.
		/// </summary>
		public static bool TryGetAttachmentPaths(string backupRoot, string attachmentPath, bool useHashedName, bool isIncoming, out string localPath, out string previewPath, out string extension, out bool usedFallbackPreview)
		{
			usedFallbackPreview = false;
			string trimmedPath = YTK.Z(attachmentPath, ' ');
			string rawExtension = Path.GetExtension(trimmedPath);
			char[] dot = GOF.I(1);
			dot[0] = '.';
			extension = rawExtension.TrimStart(dot);
			// The prefix test uses the untrimmed path, while the extension comes from the trimmed
			// one.
			if (attachmentPath.StartsWith(XNF.I(101894)))
			{
				string folder = attachmentPath.Substring(XNF.I(101894).Length).Replace('/', Path.DirectorySeparatorChar);
				string relativePath = YTK.Z(folder, ' ');
				folder = Path.GetDirectoryName(relativePath);
				string fileName;
				string hashedName;
				if (useHashedName)
				{
					// The hash is taken over the full untrimmed attachment path, and then the
					// original extension is put back on.
					hashedName = CKF.abl(attachmentPath);
					fileName = Path.ChangeExtension(hashedName, extension);
				}
				else
				{
					fileName = Path.GetFileName(relativePath);
				}
				localPath = YTK.I(backupRoot, folder, fileName);
				string suffix;
				if (isIncoming)
				{
					suffix = XNF.I(101543);
				}
				else
				{
					suffix = XNF.I(101598);
				}
				// Strips the extension and its dot before adding the suffix. For example,
				// ".../IMG_1.jpeg" with "jpeg" (4 characters) loses 5 characters and becomes
				// ".../IMG_1". The preview file name is always hashed, whatever useHashedName
				// says.
				string previewDevicePath = CPF.I(trimmedPath.Remove(trimmedPath.Length - extension.Length - 1), suffix);
				previewPath = YTK.I(backupRoot, folder, Path.ChangeExtension(CKF.abl(previewDevicePath), XNF.I(101943)));
				// If the first preview file is missing, a second suffix and extension are tried.
				// Only the incoming case sets usedFallbackPreview, and the second path is returned
				// without checking that it exists.
				if (!File.Exists(previewPath))
				{
					if (isIncoming)
					{
						usedFallbackPreview = true;
						suffix = XNF.I(101950);
					}
					else
					{
						suffix = XNF.I(101985);
					}
					previewDevicePath = CPF.I(trimmedPath.Remove(trimmedPath.Length - extension.Length - 1), suffix);
					previewPath = YTK.I(backupRoot, folder, Path.ChangeExtension(CKF.abl(previewDevicePath), XNF.I(102022)));
				}
				return true;
			}
			localPath = string.Empty;
			previewPath = string.Empty;
			return false;
		}
		/// <summary>
		/// Writes a variable-length value, least significant byte first. Up to 127 takes one byte;
		/// 128 to 32767 takes marker 129 plus two bytes; larger values take marker 130 plus four
		/// bytes. For example, 200 gives 129, 200, 0 and 40000 gives 130, 64, 156, 0, 0.
		/// </summary>
		private static void AppendLength(List<byte> buffer, int value)
		{
			if (value > 32767)
			{
				buffer.Add(130);
				buffer.Add((byte)value);
				buffer.Add((byte)(value >> 8));
				buffer.Add((byte)(value >> 16));
				buffer.Add((byte)(value >> 24));
			}
			else
			{
				if (value > 127)
				{
					buffer.Add(129);
					buffer.Add((byte)value);
					buffer.Add((byte)(value >> 8));
				}
				else
				{
					buffer.Add((byte)value);
				}
			}
		}
		/// <summary>
		/// Adds or removes the prefix mapped to key, and returns the number unchanged when the key
		/// is unknown or the number fails the pattern.
		/// </summary>
		public static string UpdatePrefix(string key, string number, bool addPrefix)
		{
			string result = number;
			try
			{
				// A null key or number throws inside the try, so the exception is logged and the
				// unchanged number is returned.
				if (prefixByKey.ContainsKey(key.ToUpper()) && Regex.IsMatch(result, XNF.I(99966)) && !string.IsNullOrEmpty(result))
				{
					string prefix = prefixByKey[key.ToUpper()];
					if (addPrefix)
					{
						// Prepends only when the number starts with neither a fixed marker nor the
						// prefix itself, so calling twice adds the prefix once.
						if (!result.StartsWith(XNF.I(102029)) && !result.StartsWith(prefix))
						{
							result = CPF.I(prefix, result);
						}
					}
					else
					{
						if (result.StartsWith(prefix))
						{
							// Removal keeps what follows the prefix. For example, a prefix "44" on
							// "44123" gives "123".
							result = number.Substring(prefix.Length);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are logged with NUK.Error and never rethrown; the caller gets whatever
				// result held when the exception happened.
				OUK.I(CPF.I(XNF.I(102032), ex.Message), NUK.Error);
			}
			return result;
		}
	}
}
