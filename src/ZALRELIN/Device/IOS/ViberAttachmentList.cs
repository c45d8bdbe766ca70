/*
 * Holds the attachments of one Viber message and maps the shared attachment-list interfaces onto
 * the typed base list.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
	class ViberAttachmentList : BaseAttachmentList<ViberAttachment, IViberAttachment>, IViberAttachmentList
	{
		ViberMsgItem owner;

		public ViberAttachmentList(ViberMsgItem owner)
		{
			this.owner = owner;
		}

		#region IAttachmentList 成员

		public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
		{
			// Each new attachment gets this list's message as its owner, so saving it later goes
			// through that message's thread and manager.
			ViberAttachment attachment = new ViberAttachment(owner, title, fileName, mimeType, mediaType);
			Add(attachment);
			return attachment;
		}
		#endregion

		IAttachment IAttachmentList.Find(Object id)
		{
			return this.Find(id);
		}

		#region IMobileList<IAttachment> 成员

		bool IMobileList<IAttachment>.Remove(IAttachment item)
		{
			return Remove(item);
		}

		IAttachment IMobileList<IAttachment>.this[int index]
		{
			get { return this[index]; }
		}
		#endregion
	}
}
