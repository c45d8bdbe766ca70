/*
 * Runs one XML request and reply exchange with a SessionBase and exposes it as an IAsyncResult.
 * Start hands the task to a session, and the progress values reported by BeginSend (25), Send (50
 * to 60), Receive (70) and FireComplete (100) mark the intended order of the stages. Subclasses
 * fill the outgoing XmlDocument in OnSend and read the reply in OnReceive. A failure in either
 * stage sets ErrorText and SyncResult instead of throwing. FireComplete sets a completion flag
 * under SyncRoot, raises Complete and signals a lazily created ManualResetEvent that WaitDone
 * blocks on.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Threading;
using System.Diagnostics;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public class SendTask : ISendTask, ISendItem, IAsyncTask, IAsyncResult
    {
        /// <summary>
        /// Assigned only through the Session property and read by Cancel; Start uses its own
        /// parameter and does not set this field.
        /// </summary>
        private SessionBase session;
        private object asyncState;
        private bool isCompleted;
        /// <summary>
        /// Stays null until AsyncWaitHandle is first read, so FireComplete has to check for null
        /// before signalling it.
        /// </summary>
        protected ManualResetEvent waitEvent;
        string errorText = string.Empty;
        /// <summary>
        /// Starts as Success and becomes Exception only on the failure paths of Send and Receive or
        /// through the protected setter; WaitDone's result depends on it.
        /// </summary>
        private SyncResult syncResult = SyncResult.Success;
        /// <summary>
        /// Private lock that guards isCompleted and waitEvent, so a handle creation and a
        /// completion cannot interleave.
        /// </summary>
        private object syncRoot = new object();
        private ProgressChangedEventHandler progressChanged;
        private EventHandler complete;
        private CancelEventHandler sending;
        private EventHandler responsed;

        public SendTask( object asyncState )
        {
            this.asyncState = asyncState;
        }
        #region IAsyncResult members

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get
            {
                // Creating the handle under the lock and starting it signalled when the task is
                // already complete means a late waiter cannot block on an event that FireComplete
                // will never set.
                lock ( SyncRoot )
                {
                    if ( waitEvent == null )
                    {
                        waitEvent = new ManualResetEvent( false );
                        if ( isCompleted )
                        {
                            waitEvent.Set();
                        }
                    }
                    return this.waitEvent;
                }
            }
        }

        public bool CompletedSynchronously
        {
            get { lock ( SyncRoot ) { return this.isCompleted; } }
        }

        public bool IsCompleted
        {
            get { lock ( SyncRoot ) { return this.isCompleted; } }
        }

        public object AsyncState
        {
            get { return asyncState; }
        }
        #endregion
        #region public members

        public object SyncRoot
        {
            get { return this.syncRoot; }
        }

        public SyncResult SyncResult
        {
            get { return syncResult; }
            protected set { syncResult = value; }
        }

        public string ErrorText
        {
            get { return errorText; }
            protected set { errorText = value; }
        }

        public SessionBase Session
        {
            get { return this.session; }
            set { session = value; }
        }

        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                // Lock-free subscribe: the combined delegate is stored only if the field still
                // holds the value read. If another thread changed it in between, CompareExchange
                // returns the newer value and the loop retries with it. The other three events use
                // the same pattern.
                ProgressChangedEventHandler handler, current;
                current = progressChanged;
                do
                {
                    handler = current;
                    current = System.Threading.Interlocked.CompareExchange<ProgressChangedEventHandler>( ref progressChanged, handler + value, current );
                } while ( current != handler );
            }
            remove
            {
                ProgressChangedEventHandler handler, current;
                current = progressChanged;
                do
                {
                    handler = current;
                    current = System.Threading.Interlocked.CompareExchange<ProgressChangedEventHandler>( ref progressChanged, handler - value, current );
                } while ( current != handler );
            }
        }

        public event EventHandler Complete
        {
            add
            {
                EventHandler handler, current;
                current = complete;
                do
                {
                    handler = current;
                    current = System.Threading.Interlocked.CompareExchange( ref complete, handler + value, current );
                } while ( current != handler );
            }
            remove
            {
                EventHandler handler, current;
                current = complete;
                do
                {
                    handler = current;
                    current = System.Threading.Interlocked.CompareExchange( ref complete, handler - value, current );
                } while ( current != handler );
            }
        }

        public event CancelEventHandler Sending
        {
            add
            {
                CancelEventHandler handler, current;
                current = sending;
                do
                {
                    handler = current;
                    current = System.Threading.Interlocked.CompareExchange<CancelEventHandler>( ref sending, handler + value, current );
                } while ( current != handler );
            }
            remove
            {
                CancelEventHandler handler, current;
                current = sending;
                do
                {
                    handler = current;
                    current = System.Threading.Interlocked.CompareExchange<CancelEventHandler>( ref sending, handler - value, current );
                } while ( current != handler );
            }
        }

        public event EventHandler Responsed
        {
            add
            {
                EventHandler handler, current;
                current = responsed;
                do
                {
                    handler = current;
                    current = System.Threading.Interlocked.CompareExchange( ref responsed, handler + value, current );
                } while ( current != handler );
            }
            remove
            {
                EventHandler handler, current;
                current = responsed;
                do
                {
                    handler = current;
                    current = System.Threading.Interlocked.CompareExchange( ref responsed, handler - value, current );
                } while ( current != handler );
            }
        }
        #endregion
        /// <summary>
        /// Only passes the task to the given session; the Session property stays as it was, so
        /// Cancel works only if Session was assigned separately.
        /// </summary>
        public void Start( SessionBase session )
        {
            session.Send( this );
        }

        /// <summary>
        /// The document starts empty and OnSend fills it before it is written to the writer. A null
        /// writer records an Exception result and writes nothing, and progress ends at 60 either
        /// way.
        /// </summary>
        public void Send( SessionBase session, XmlWriter writer )
        {
            OnProgressChanged( 50 );
            if ( writer == null )
            {
                OnProgressChanged( 70 );
                errorText = "Send  Error";
                syncResult = SyncResult.Exception;
                Loger.WriteLine( errorText, LogerLevel.Debug );
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                OnSend( doc );
                // Testing the Debug flag first means InnerXml is serialized only when debug
                // logging is enabled.
                if ( ( Loger.LogerLevel & LogerLevel.Debug ) == LogerLevel.Debug )
                {
                    Loger.WriteLine( string.Format( "Socket Send Command {0}", doc.InnerXml ), LogerLevel.Debug );
                }
                doc.WriteTo( writer );
            }
            OnProgressChanged( 60 );
        }

        public void Receive( SessionBase session, XmlReader reader )
        {
            if ( reader == null )
            {
                OnProgressChanged( 70 );
                errorText = "Send Or Receive Error";
                syncResult = SyncResult.Exception;
                Loger.WriteLine( errorText, LogerLevel.Debug );
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading the reply does not fetch any external DTDs or entities
                // it references.
                doc.XmlResolver = null;
                try
                {
                    doc.Load( reader );
                }
                catch ( XmlException )
                {
                    OnProgressChanged( 70 );
                    errorText = "Send Or Receive Error";
                    syncResult = SyncResult.Exception;
                    Loger.WriteLine( errorText, LogerLevel.Debug );
                    FireComplete();
                    return;
                }
                if ( ( Loger.LogerLevel & LogerLevel.Debug ) == LogerLevel.Debug )
                {
                    Loger.WriteLine( string.Format( "Socket Send Command {0}", doc.InnerXml ), LogerLevel.Debug );
                }
                OnProgressChanged( 70 );
                // OnReceive runs before Responsed, so Responsed handlers see whatever state the
                // subclass built from the reply.
                OnReceive( doc );
                OnResponsed( EventArgs.Empty );
            }
            // Reached by both the null-reader path and the successful path, so each Receive call
            // that does not hit the parse failure completes the task exactly once here.
            FireComplete();
        }

        public void FireComplete()
        {
            // The flag is set and the handle read under the lock, so a handle created by
            // AsyncWaitHandle is either signalled here or already sees the flag and starts
            // signalled.
            ManualResetEvent handle;
            lock ( SyncRoot )
            {
                this.isCompleted = true;
                handle = this.waitEvent;
            }
            // Handlers run after the lock is released, so other threads are not held on SyncRoot
            // while Complete handlers execute.
            OnProgressChanged( 100 );
            OnComplete( EventArgs.Empty );
            if ( handle != null )
            {
                // The handle is set only after the Complete handlers return, so a thread woken in
                // WaitDone finds those handlers already finished.
                handle.Set();
            }

        }

        /// <summary>
        /// Handlers may set args.Cancel; this method does not read the flag, so the caller must
        /// check it.
        /// </summary>
        public void BeginSend( SessionBase session, CancelEventArgs args )
        {
            OnProgressChanged( 25 );
            OnSending( args );
        }

        protected virtual void OnSending( CancelEventArgs e )
        {
            CancelEventHandler handler = sending;
            if ( handler != null )
                handler( this, e );
        }

        /// <summary>
        /// Empty hook that a subclass overrides to build the request; the document is already
        /// attached to nothing and is written out right after this returns.
        /// </summary>
        protected virtual void OnSend( XmlDocument e )
        {
        }

        protected virtual void OnReceive( XmlDocument e )
        {
        }

        internal void OnProgressChanged( int e )
        {
            ProgressChangedEventHandler handler = this.progressChanged;
            if ( handler != null )
            {
                // The percentage is passed with asyncState as the user state, so subscribers can
                // tell which caller's task reported progress.
                handler( this, new ProgressChangedEventArgs( e, asyncState ) );
            }
        }

        public void Cancel()
        {
            lock ( this.SyncRoot )
            {
                // Checking the flag under the same lock FireComplete uses means a task whose
                // completion has been recorded is never removed; a task without a session is left
                // alone too.
                if ( this.session != null
                    && !isCompleted )
                {
                    session.RemoveItem( this );
                }
            }
        }

        public bool WaitDone()
        {
            // Minus one is the infinite timeout for WaitOne.
            return WaitDone( -1 );
        }

        /// <summary>
        /// A timeout of -1 waits without limit; a wait that times out returns false, otherwise the
        /// result reflects SyncResult.
        /// </summary>
        public bool WaitDone( int millisecondsTimeout )
        {
            // When the task is already complete, this skips creating a wait handle that nobody
            // needs.
            if ( !isCompleted )
            {
                WaitHandle hand = this.AsyncWaitHandle;
                if ( !hand.WaitOne( millisecondsTimeout, false ) )
                    return false;
            }
            // A completed task that failed returns false just like a timeout, so callers must read
            // SyncResult or ErrorText to tell the two apart.
            return this.SyncResult == SyncResult.Success;
        }

        protected virtual void OnComplete( EventArgs e )
        {
            EventHandler handler = complete;
            if ( handler != null )
                handler( this, e );
        }

        protected virtual void OnResponsed( EventArgs e )
        {
            EventHandler handler = responsed;
            if ( handler != null )
                handler( this, e );
        }
    }
}
