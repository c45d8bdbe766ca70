/*
 * Holds the document files of one app, and each file it creates is bound to that app.
 */
using System;
using System.IO;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    internal class AppDocumentFileList : DataItemList<AppDocumentFile, IAppDocumentFile>, IAppDocumentFileList
    {
        private AppDocumentItem owner;

        public AppDocumentFileList(AppDocumentItem owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The argument becomes the new file's device path.
        /// </summary>
        public IAppDocumentFile AddFile(string fileName)
        {
            AppDocumentFile item = new AppDocumentFile(owner, fileName);
            this.Add(item);
            return item;
        }

		#region IFileDataItemList Members

		public IAppDocumentFile Find(string path)
		{
			foreach (IAppDocumentFile file in this)
			{
				// Ordinal, case-sensitive comparison of the full path; returns the first match, or
				// null when there is none.
				if (string.Equals(file.Path, path))
				{
					return file;
				}
			}
			return null;
		}
		#endregion
	}
}
