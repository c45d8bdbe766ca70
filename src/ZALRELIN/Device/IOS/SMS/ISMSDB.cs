namespace ZALRELIN.Device.IOS.SMS
{
    using System;
    using System.Collections.Generic;
    using ZALRELIN.Device.Base;

    /// <summary>
    /// Defines SMS database interface.
    /// </summary>
    internal interface ISMSDB : IDisposable
    {
        /// <summary>
        /// SMS Database exists or not.
        /// </summary>
        bool Exists { get; }

        int GetMsgCount();

        /// <summary>
        /// Number of conversations in the database, counted in SQL; GetThreads may return fewer
        /// when it merges conversations with the same address.
        /// </summary>
        int GetThreadCount();

        IList<IOSThreadRecord> GetThreads();

        IList<IOSSmsRecord> GetItems();

        IList<IOSSmsRecord> GetItems(SmsThread thread);

        /// <summary>
        /// useHashFileName chooses how attachment file names under smsRootPath are resolved.
        /// </summary>
        IList<IOSAttachmentRecord> GetAttachments(SmsItem item, string smsRootPath, bool useHashFileName);

        int UpdateThread(SmsThread thread);

        int UpdateMsg(SmsItem item);

        int UpdateAttachment(Attachment attachment);

        /// <summary>
        /// Returns an int like the update methods, which callers can use as a count.
        /// </summary>
        int ClearAll();

        IList<string> GetAllAttachmentFileFullNameList();

        long GetTotalAttachmentSize();

        /// <summary>
        /// Calls should be paired, with update calls placed between BeginUpdate and EndUpdate.
        /// </summary>
        void BeginUpdate();
        void EndUpdate();
    }
}
