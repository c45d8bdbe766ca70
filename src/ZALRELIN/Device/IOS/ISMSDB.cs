using System;
using System.IO;

namespace ZALRELIN.Device.IOS {
  #region SmsDBThread and other
  /// <summary>
  /// ThreadType
  /// </summary>
  public enum SmsDBServiceType {
    /// <summary>
    /// SMS is 0 and is the default service type.
    /// </summary>
    SMS = 0,
    /// <summary>
    /// IMeassage is spelled this way, and callers refer to the member by that exact name.
    /// </summary>
    IMeassage = 1,
  }
  /// <summary>
  /// ChatType
  /// </summary>
  public enum SmsDBChatType {
    /// <summary>
    /// Chat is ordinal 0 and GroupChat is ordinal 1, both implicit.
    /// </summary>
    Chat,
    GroupChat,
  }
  /// <summary>
  /// SmsDBType
  /// </summary>
  public enum SmsDBType {
    /// <summary>
    /// The values are implicit ordinals, SMS = 0, MMS = 1, IMessage = 2. They are not the same
    /// numbering as SmsDBServiceType, where IMeassage is 1.
    /// </summary>
    SMS, MMS, IMessage,
  }
  /// <summary>
  /// SmsDBSendState
  /// </summary>
  public enum SmsDBSendState {
    /// <summary>
    /// None is 0, the state held by a default-initialized SmsDBSendState.
    /// </summary>
    None = 0,
    InBox = 1,
    Sent = 2,
    Draft = 3,
    Pending = 4,
    Fail = 5,
    Sending = 6,
  }
  /// <summary>
  /// Inbox is 0 and Outbox is 1. This is a separate numbering from SmsDBSendState, where InBox is
  /// 1.
  /// </summary>
  public enum SmsDBDirection {
    Inbox = 0,
    Outbox = 1,
  }
  #endregion

  /// <summary>
  /// ISMSDB
  /// </summary>
  public interface ISMSDB : IBatchDB, IDisposable {
    /// <summary>
    /// Get temp file path in uploading.
    /// </summary>
    string GetTempPath { get; }
    #region ALL
    /// <summary>
    /// Get threads count
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    bool GetCount(out int count);
    /// <summary>
    /// Get db size
    /// </summary>
    /// <param name="size"></param>
    /// <returns></returns>
    bool GetSize(out long size);
    #endregion
    #region Threads
    /// <summary>
    /// Get all threads
    /// </summary>
    /// <returns></returns>
    SmsDBThread[] GetThreads();
    /// <summary>
    /// GetThread
    /// </summary>
    /// <param name="threadId"></param>
    /// <param name="roomname"></param>
    /// <param name="threadType"></param>
    /// <returns></returns>
    SmsDBThread GetThread(int threadId, string roomname, SmsDBServiceType threadType);
    /// <summary>
    /// get all thread items
    /// </summary>
    /// <param name="threadId"></param>
    /// <param name="roomname"></param>
    /// <param name="threadType"></param>
    /// <returns></returns>
    SmsDBItem[] GetThreadItems(int threadId, string roomname, SmsDBServiceType threadType);
    /// <summary>
    /// GetAttachmentStream
    /// </summary>
    /// <param name="attachmentDBItem"></param>
    /// <returns></returns>
    Stream GetAttachmentStream(AttachmentDBItem attachmentDBItem);
    /// <summary>
    /// GetItems
    /// </summary>
    /// <returns></returns>
    SmsDBItem[] GetItems();
    #endregion
  }
}
