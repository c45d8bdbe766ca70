/*
 * Represents one Viber message inside a thread, with its fields held in a record. Message ids are
 * unique across the manager: loading a record raises the manager's highest message id, and the
 * lists take new ids above it. Each message owns its attachment list and reaches the manager
 * through its thread.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
	class ViberMsgItem : BaseMsgItem<BaseViberMessageRecord>, IViberMsgItem
	{
		ViberThread thread;
		ViberAttachmentList attachments;

		internal int autoid;

		internal ViberMsgItem(ViberThread thread)
		{
			this.thread = thread;
			this.attachments = new ViberAttachmentList(this);
			// A new message gets a random id seeded from a fresh Guid's hash. Lists that add
			// messages then overwrite this id with the manager's next number.
			this.Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
		}
		internal ViberMsgItem(ViberThread thread, BaseViberMessageRecord record) : base(record)
		{
			this.thread = thread;
			// This keeps the manager's maximum at or above every loaded id, so a later ++maxMsgId
			// cannot reuse an id. For example, loading ids 5 and 40 leaves the maximum at 40, and
			// the next added message gets 41.
			if (record.id > thread.Owner.maxMsgId) {
				thread.Owner.maxMsgId = record.id;
			}
			this.attachments =  new ViberAttachmentList(this);
		}

		internal ViberMsgItem(ViberThread thread, string sender, string content)
			: this(thread)
		{
			Record.number = sender;
			Record.text = content;
			// The time is set to now here. Callers that know the real time, such as the
			// six-argument Add on the message list, overwrite it afterwards.
			Record.time = DateTime.Now;
		}
		#region IMsgItem 成员

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			AsyncTask task = GetSaveTask(completed, userState);
			thread.Owner.AddTaskDelayCommit(task);
			return task;
		}

		internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			return new MultiAsyncTask(null, null);
		}
		#endregion
		#region IViberMsgItem 成员

		public ViberThread Thread
		{
			get { return thread; }
		}

		public Int32 Id
		{
			get { return this.Record.id; }
            set { this.Record.id = value; }
		}

		public Int32 AttachmentId
		{
			get { return this.Record.attachmentid; }
			set { this.Record.attachmentid = value; }
		}

		/// <summary>
		/// Reads and writes the owning thread's Id; the record id is read only when there is no
		/// thread.
		/// </summary>
		public Int32 ThreadId
		{
			get
			{
				int id = this.Record.id;
				if (id >= 0 && thread == null)
					return id;
				else if (thread != null)
					return thread.Id;
				else
					return id;
			}
			set { thread.Id = value; }
		}

		public CallType CallType
		{
			get { return this.Record.calltype; }
			set { this.Record.calltype = value; }
		}

		public ExtCallType ExCallType
		{
			get { return this.Record.extcalltype; }
			set { this.Record.extcalltype = value; }
		}

		public TimeSpan Duration
		{
			get { return this.Record.duration; }
			set { this.Record.duration = value; }

		}
		#endregion
		#region IMsgItem2 成员

		IAttachmentList IMsgItem.Attachments
		{
			get { return this.attachments; }
		}
		#endregion
		#region IViberMsgItem 成员


		public ViberAttachmentList Attachments
		{
			get
			{
				return attachments;
			}
		}
		#endregion

		#region IMsgItem2 成员


		MsgType IMsgItem2.MsgType
		{
			get { return MsgType; }
		}

		MsgNoticeType IMsgItem2.NoticeType
		{
			get { return NoticeType; }
		}

		string IMsgItem2.ToNumber
		{
			get { return ToNumber; }
		}

		string IMsgItem2.ToName
		{
			get { return ToName; }
		}

		#endregion
	}
}
