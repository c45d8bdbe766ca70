/*
 * Decides which files an iOS backup keeps as app documents. The handler is built with no
 * individual file entries and one included directory, the app data container root, and it
 * completes with CompleteWhith.All. For each candidate file, whether from a full pass
 * (OnCheckBackupFile) or an incremental pass (OnCheckIncBackupFile), the base class decides first.
 * This handler then refines or extends that decision through IsNeedFile. IsNeedFile judges a file
 * by its extension against the owner's supported media types and extensions, both captured in the
 * constructor.
 */
using System;  
using System.IO;
using System.Collections.Generic;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
	internal class AppDocBackupHandler : ZALRELIN.Device.IOS.Protocols.BackupHandler
	{
		private AMDevice device;
		private AppDocumentManager owner;
		private const string appdomainprefix = @"AppDomain-";

		internal static string[] includeExtensions = { "txt", "pdf", "doc", "docx", "xls", "xlsx", "ppt", "pptx", "numbers", "pages", "key", "zip" };

		private static Dictionary<string, string> dbfiles = new Dictionary<string, string> { };
		private static Dictionary<string, string> dbincludedirs = new Dictionary<string, string> { 
            { @"/var/mobile/Containers/Data/Application/", string.Empty } 
        };
		private MediaType supportMediaTypes;
		/// <summary>
		/// Used only as a set of the owner's extensions; the stored value 1 carries no meaning.
		/// </summary>
		private Dictionary<string, int> includeExtensionDict = new Dictionary<string, int>();

		public AppDocBackupHandler(ZALRELIN.Device.IOS.Protocols.AMDevice device, AppDocumentManager owner)
			: base(dbfiles, dbincludedirs, ZALRELIN.Device.IOS.Protocols.BackupHandler.CompleteWhith.All)
		{
			this.device = device;
			this.owner = owner;

			// Repeated extensions just overwrite the same key, so duplicates in the owner's list
			// are harmless.
			foreach (string extension in owner.SupportFileExtensions)
			{
				this.includeExtensionDict[extension] = 1;
			}
			this.supportMediaTypes = owner.SupportMediaTypes;
		}

		public override void OnCheckBackupFile(BackupFileEventArgs e)
		{
			// The flag is read before the base call so the check below can tell whether the base
			// class newly switched the file on.
			bool bUseFile = e.UseFile;
			base.OnCheckBackupFile(e);

			// Only when the base class has just turned UseFile on through an extension match is
			// the decision re-checked, and IsNeedFile may turn it back off; a file that was
			// already on, or one matched another way, is left as the base class decided.
			if (e.UseFile && bUseFile == false &&
				e.MatchType == BackupFileMatchType.Extension)
			{
				e.UseFile = this.IsNeedFile(e.FileName);
			}
		}

		public override bool OnCheckIncBackupFile(MBFileRecord fileRecord)
		{
			bool bNeed = base.OnCheckIncBackupFile(fileRecord);
			string domain = fileRecord.Domain;
			string name = fileRecord.Path;
			// In the incremental pass this only adds files: a plain file in any domain beginning
			// with "AppDomain" that the base class rejected is kept if IsNeedFile accepts its
			// path.
			if (bNeed == false &&
				fileRecord.Type == FileSystemType.File &&
				string.IsNullOrEmpty(domain) == false &&
				domain.StartsWith("AppDomain"))
			{
				bNeed = this.IsNeedFile(name);
			}

			return bNeed;
		}

		private bool IsNeedFile(string fileName)
		{
			bool bNeed = false;
            // The extension is lowercased so it matches the owner's list whatever its case; a name
            // without an extension yields false.
            string ext = StringUtils.SafeToLower(UnixPath.GetExtensionWithoutDot(fileName));
			if (string.IsNullOrEmpty(ext) == false)
			{
				MediaType mediaType = MediaTypeHelper.MediaTypeByExtension(ext);
				// The media type must share at least one flag with the owner's supported types, or
				// the file is rejected.
				if ((mediaType & this.supportMediaTypes) != 0)
				{
					// Doc and Ebook files are always kept; Other and EFile files are kept only if
					// their exact extension is in the owner's list; every other media type is
					// rejected.
					switch (mediaType)
					{
						case MediaType.Doc:
						case MediaType.Ebook:
							bNeed = true;
							break;
						case MediaType.Other:
						case MediaType.EFile:
							bNeed = this.includeExtensionDict.ContainsKey(ext);
							break;

					}
				}
			}

			return bNeed;
		}
	}
}
