/*
 * Represents one note inside a folder and ties saving the note to saving its attachments. A new
 * note takes its id from the manager's shared counter and its folder id from the owning folder.
 * The internal constructors rebuild a note from a loaded entity record or from an existing base
 * record. Save does not write anything at once: it builds the combined task and queues it with
 * delayed commit on the manager's transaction.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
   /// <summary>IOS设备的备忘录。
    /// 
    /// IOS的没推录稍有不同，定制的备忘录数据库并不使用内容里的Id号，似乎是采用的位置序号
    /// </summary>
   class NoteItem : BaseNoteItem<BaseNoteRecord>, INoteItem
   {
      /// <summary>
      /// Folder the note belongs to; FolderId and the manager reached through owner.Owner both
      /// depend on it, so every constructor sets it.
      /// </summary>
      private NoteFolder owner;
      private NoteAttachmentList attachments;

      public NoteItem(NoteFolder owner)
      {
         this.owner = owner;

            // Each call advances the manager's shared counter, so two notes created in a row get
            // consecutive ids, e.g. 11 then 12 from the starting value 10.
            this.Record.id = owner.Owner.IncId();
            this.Record.folderId = owner.Id;
            attachments = new NoteAttachmentList(this);
        }

       internal NoteItem(NoteFolder owner, NoteEntityRecord record)
       {
           this.owner = owner;
           this.Id = record.Id;
           this.Title = record.Title;
           this.Author = record.Author;
           this.Content = record.Content;
           this.AddedTime = record.CreateTime;
           this.ModifiedTime = record.ModifiedTime;
           attachments = new NoteAttachmentList(this);
       }

       internal NoteItem(NoteFolder owner, BaseNoteRecord record) :base(record)
       {
           this.owner = owner;
           attachments = new NoteAttachmentList(this);
       }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            owner.Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            MultiAsyncTask mTask = new MultiAsyncTask(null, null);
            // An unchanged note adds no note write, but its attachments are still queued, so an
            // attachment edit on an untouched note is still saved.
            if(HasChange)
            {
                mTask.Add(new NoteItemSaveTask(this, completed, userState));
            }

            mTask.Add(attachments.GetSaveTask(null, null, null));

            return mTask;
        }

       /// <summary>
       /// Null text fields in the source become empty strings here; a source that is not INoteItem
       /// leaves this note unchanged, and Id is never copied.
       /// </summary>
       public void Assign(object src)
       {
           INoteItem iSrc = src as INoteItem;
           if (iSrc!=null)
           {

               Title = iSrc.Title == null ? string.Empty : iSrc.Title;
               Content = iSrc.Content == null ? string.Empty : iSrc.Content;
               Author = iSrc.Author == null ? string.Empty : iSrc.Author;
               Summary = iSrc.Summary == null ? string.Empty : iSrc.Summary;
               Snippet = iSrc.Snippet == null ? string.Empty : iSrc.Snippet;
               AddedTime = iSrc.AddedTime;
               ModifiedTime = iSrc.ModifiedTime;
           }
       }


      public int FolderId
      {
         get
         {
            return owner.Id;
         }
      }

      public NoteFolder Owner
      {
         get
         {
            return owner;
         }
      }

       INoteAttachmentList INoteItem.Attachments
       {
           get { return this.Attachments; }
       }

       public NoteAttachmentList Attachments
       {
           get {
               return this.attachments;
           }
       }


   }
}
