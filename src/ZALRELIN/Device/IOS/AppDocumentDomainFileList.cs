/*
 * Holds the files of one app document domain and creates them with that domain as owner. AddFile
 * passes an empty local path so each new file resolves its local copy lazily. Find is a linear
 * scan that returns the first file whose Path matches exactly, using case-sensitive ordinal
 * comparison, or null when none does.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Medias;
using static ZALRELIN.Device.IOS.PlayableMedia;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;
using System.Management;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    internal class AppDocumentDomainFileList : DataItemList<AppDocumentDomainFile, IAppDocumentFile>,
        IAppDocumentFileList
    {
        #region property
        WeChatAppDocDomain owner;

        #endregion

        public AppDocumentDomainFileList(WeChatAppDocDomain owner)
        {
            this.owner = owner;
        }
        /// <summary>
        /// The argument becomes the file's device path, not just its name.
        /// </summary>
        public IAppDocumentFile AddFile(string fileName)
        {
            AppDocumentDomainFile ret = new AppDocumentDomainFile(owner, fileName, "");
            Add(ret);
            return ret;
        }
        public IAppDocumentFile Find(string path)
        {
            foreach (IAppDocumentFile item in this)
            {
                if (String.Equals(item.Path, path))
                {
                    return item;
                }
            }
            return null;
        }
    }

}
