/*
 * Contracts for exchanging items over a session. An ISendItem is bound to a SessionBase, writes
 * itself to XML in Send and reads the answer from XML in Receive. An ISendTask is started on a
 * SessionBase and exposes SyncResult, ErrorText and the Sending and Complete events. ISession
 * sends and receives raw byte buffers, each call returning a success flag.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace ZALRELIN.Device.IOS {
  #region SendItemCanceledEventHandler SendItemCanceledEventArgs
  public delegate void SendItemCancelHandler(object sender, SendItemCancelEventArgs e);
  #endregion

  #region ISendItem
  public interface ISendItem {
    SessionBase Session { get; set; }
    /// <summary>
    /// Receives CancelEventArgs, so an implementation can set Cancel before anything is written.
    /// </summary>
    void BeginSend(SessionBase session, CancelEventArgs args);
    void Send(SessionBase session, XmlWriter writer);
    void Receive(SessionBase session, XmlReader reader);
  }
  #endregion

  #region ISendTask
  public interface ISendTask : IAsyncTask, IAsyncResult {
    SyncResult SyncResult { get; }
    string ErrorText { get; }
    event CancelEventHandler Sending;
    event EventHandler Complete;
    void Start(SessionBase session);
  }
  #endregion

  #region ISession
  public interface ISession : IDisposable {
    bool Connected { get; }
    void Start();
    void Stop();
    /// <summary>
    /// Send
    /// </summary>
    /// <param name="buffer"></param>
    /// <returns></returns>
    bool Send(byte[] buffer);
    /// <summary>
    /// Recive
    /// </summary>
    /// <param name="buffer"></param>
    /// <returns></returns>
    bool Receive(out byte[] buffer);
  }
  #endregion
}
