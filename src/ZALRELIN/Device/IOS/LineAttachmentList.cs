/*
 * Holds the attachments of one LineMsgItem and exposes them through the general attachment list
 * interfaces. Each attachment it creates is bound to that same owning message.
 */
using ZALRELIN.Device.Base;
using ZALRELIN.Device;

using ZALRELIN.Device.Base;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS
{
    internal class LineAttachmentList : BaseAttachmentList<LineAttachment, ILineAttachment>, IAttachmentList 
    {
        private LineMsgItem owner;
        public LineAttachmentList(LineMsgItem owner)
        {
            this.owner = owner;
        }

        public LineMsgItem Owner
        {
            get
            {
                return this.owner;
            }
        }

        public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
        {
            // Built with this list's owner, so the new attachment's Save can reach the manager's
            // transaction through it.
            LineAttachment attachment = new LineAttachment(this.owner, title, fileName, mimeType, mediaType);
            this.Add(attachment);
            return attachment;
        }

        #region IAttachmentList Members

        /// <summary>
        /// Explicit interface members forward to the base list, so interface callers get
        /// IAttachment without seeing LineAttachment.
        /// </summary>
        IAttachment IAttachmentList.Find(object id)
        {
            return this.Find(id);
        }

        #endregion

        #region IAttachmentList Members

        bool IMobileList<IAttachment>.Remove(IAttachment item)
        {
            return base.Remove(item);
        }

        IAttachment IMobileList<IAttachment>.this[int index]
        {
            get { return base[index]; }
        }
        #endregion
    }
}
