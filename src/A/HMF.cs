/*
 * Runs a device media sync on top of an RLK operation. Open gets a session for a media category. A
 * timer then checks that the session is still alive. SyncIfNeeded decides whether to run
 * PerformSync, which writes a generated plist and the bytes Session.DB returns for it, then
 * starts, finishes and commits the session and marks the reported items. The session comes lazily
 * from the device through the Session property, and every read of it starts the keep-alive timer
 * if none is running; Z and LB stop it. The item setters all use the category field, which
 * PerformSync swaps for AllSyncCategories while it runs.
 */
namespace A
{
    using F;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Threading;

    internal class HMF : RLK
    {
        private const string SyncMediaPath = "/iTunes_Control/Sync/Media";
        private const ZALRELIN.Device.MediaCategoryType AllSyncCategories = (ZALRELIN.Device.MediaCategoryType) 8067;
        private ZALRELIN.Device.MediaType mediaType;
        /// <summary>
        /// Null means no timer is running; StartKeepAlive creates it and StopKeepAlive disposes it.
        /// </summary>
        protected System.Threading.Timer keepAliveTimer;
        protected YEB device;
        protected IFB session;
        protected ZALRELIN.Device.MediaCategoryType category;
        protected WEB fileSystem;
        protected IMF[] operations;
        protected int syncVersion;
        private bool progressStarted;

        public HMF(YEB device, IMF[] operations, ZALRELIN.Device.MediaType mediaType, ZALRELIN.Device.MediaCategoryType category, BKK callback, object state) : base(callback, state)
        {
            this.syncVersion = 1;
            this.device = device;
            this.fileSystem = device.I;
            this.operations = operations;
            this.mediaType = mediaType;
            this.category = category;
            bool flag = device.I(AFB.Sync, this);
        }

        protected bool Open()
        {
            return this.Open(this.category);
        }

        /// <summary>
        /// Parses with NumberStyles.Any under the invariant culture, so "1,000" yields 1000, while
        /// null or unparsable text yields defaultValue.
        /// </summary>
        private int ParseInt(string text, int defaultValue)
        {
            int num;
            return (!int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out num) ? defaultValue : num);
        }

        protected override void Z(bool disposing)
        {
            if (disposing)
            {
                this.StopKeepAlive();
            }
            base.Z(disposing);
        }

        /// <summary>
        /// Passes a child's progress on only when neither this operation nor the sending JMF
        /// reports QB; progress from a sender of any other type is dropped.
        /// </summary>
        internal void OnChildProgress(object sender, ProgressChangedEventArgs e)
        {
            if (!base.QB)
            {
                JMF jmf = sender as JMF;
                if ((jmf != null) && !jmf.QB)
                {
                    if (!this.progressStarted)
                    {
                        this.progressStarted = true;
                    }
                    base.UF(this, e);
                }
            }
        }

        protected override void LB(CKK result)
        {
            this.StopKeepAlive();
            base.LB(result);
        }

        /// <summary>
        /// The first tick comes 20000 ms after creation and then one every 20000 ms, on a
        /// thread-pool thread. A timer that already exists is kept, so Session can call this on
        /// every read.
        /// </summary>
        private void StartKeepAlive()
        {
            if (this.keepAliveTimer == null)
            {
                this.keepAliveTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.OnKeepAlive), null, 0x4e20, 0x4e20);
            }
        }

        /// <summary>
        /// The field is cleared before the timer is disposed, so a disposed timer is never left in
        /// it.
        /// </summary>
        private void StopKeepAlive()
        {
            System.Threading.Timer timer = this.keepAliveTimer;
            if (timer != null)
            {
                this.keepAliveTimer = null;
                timer.Dispose();
            }
        }

        /// <summary>
        /// When IsSessionAlive returns false, CB is called on the session and UE(false) on the
        /// base. Exceptions are logged and swallowed, because an unhandled exception in a timer
        /// callback would end the process.
        /// </summary>
        private void OnKeepAlive(object state)
        {
            try
            {
                if (!this.IsSessionAlive())
                {
                    ((RFB) this.session).CB();
                    base.UE(false);
                }
            }
            catch (System.Exception exception)
            {
                OUK.I(XNF.I(0x1E29F), exception);
            }
        }

        protected override void FC()
        {
            base.FC();
        }

        /// <summary>
        /// Makes at most two attempts, and each one fetches a fresh session from the device. An
        /// attempt whose AB call fails only counts down. Otherwise it starts the timer and, when GB
        /// is false, waits on FB, falling back to KE with a JCB if that wait fails. It then waits
        /// on EB for the category. Success returns at once, and a failure with GB false calls CB
        /// before the next attempt. If both attempts fail, num2 goes 2, 1, 0 and false is returned.
        /// </summary>
        protected bool Open(ZALRELIN.Device.MediaCategoryType category)
        {
            bool flag = false;
            bool flag2 = true;
            int num2 = 2;
            do
            {
                this.session = this.device.I;
                if (((RFB) this.session).AB())
                {
                    this.StartKeepAlive();
                    bool flag3 = this.session.DB(category);
                    if (!this.session.GB)
                    {
                        MMK mk = this.session.FB();
                        if (!base.EE(mk, 600000))
                        {
                            bool flag4 = base.KE(new JCB(this.device));
                            flag2 = true;
                        }
                    }
                    MMK async = this.session.EB(category, null, DOF.I);
                    flag = base.EE(async, 0xea60);
                    flag2 = !this.session.GB;
                    if (flag)
                    {
                        return flag;
                    }
                    if (flag2)
                    {
                        flag2 = false;
                        ((RFB) this.session).CB();
                    }
                }
                num2--;
            }
            while (base.WE && (!flag && (num2 > 0)));
            return flag;
        }

        /// <summary>
        /// When the device's XFF reports DB, that value is copied into Session.HB and a step runs
        /// first. With the device's I.I.Major at 7 or more the step is KE with a JCB, followed by Z
        /// when the XFF reports CB. Below 7 it is aab, but only when EB is set. PerformSync runs
        /// only if the step returned true and HB is still set. Example: Major 6 with EB false
        /// leaves flag false, so there is no sync and the result is false.
        /// </summary>
        protected bool SyncIfNeeded()
        {
            bool flag = true;
            XFF aff = new XFF(this.device);
            if (aff.DB)
            {
                flag = false;
                this.Session.HB = aff.DB;
                if (this.device.I.I.Major >= 7)
                {
                    flag = base.KE(new JCB(this.device));
                    if (aff.CB)
                    {
                        aff.Z();
                    }
                }
                else if (aff.EB)
                {
                    flag = aff.aab();
                }
                if (flag && this.Session.HB)
                {
                    flag = this.PerformSync();
                }
                return flag;
            }
            // Reads the field, not Session, so no session is fetched and no timer is started when
            // none exists; then the result is true.
            if ((this.session != null) && this.session.HB)
            {
                flag = this.PerformSync();
            }
            return flag;
        }

        /// <summary>
        /// Sets the category to AllSyncCategories and, after a successful Open, restores it in
        /// finally. The steps run in order: build the plist, write it and Session.DB's output, call
        /// StartSession, begin the finish and the commit, then read the status. The result is true
        /// only when the status read and the commit wait both succeed, and then HB is cleared so
        /// SyncIfNeeded does not sync again.
        /// </summary>
        private bool PerformSync()
        {
            bool flag = false;
            ZALRELIN.Device.MediaCategoryType previousCategory = this.category;
            ZALRELIN.Device.MediaCategoryType type2 = AllSyncCategories;
            this.category = type2;
            if (this.Open(type2))
            {
                // Both handles start as AQF.I so that finally can wait on them and call AB even if
                // an exception comes before the real operations begin.
                MMK mmk = AQF.I;
                MMK mmk2 = AQF.I;
                try
                {
                    ILJ jlj2;
                    this.syncVersion = 1;
                    ILJ i = this.CreateSyncPlist(this.device);
                    if (OUK.I(NUK.Debug))
                    {
                        OUK.I(CPF.I(XNF.I(0x57FB), i.ToString()), NUK.Debug);
                    }
                    if (!this.fileSystem.HB(XNF.I(0xCEEA)))
                    {
                        bool flag2 = this.fileSystem.IB(XNF.I(0xCEEA));
                    }
                    byte[] bytes = NEB.I(i);
                    this.WriteFile(this.fileSystem, XNF.I(0x1E2B8), bytes);
                    // If DB returns null, WriteFile skips the second write.
                    byte[] buffer2 = this.Session.DB(bytes);
                    this.WriteFile(this.fileSystem, XNF.I(0x1E315), buffer2);
                    bool flag4 = this.StartSession();
                    mmk = this.BeginFinish();
                    mmk2 = this.BeginCommit();
                    // A true result with a null status gives no item updates, but the commit is
                    // still awaited.
                    if (this.TryReadStatus(type2, out jlj2))
                    {
                        if (jlj2 != null)
                        {
                            // GetItems makes fresh GMF objects with Handled false, so every listed
                            // item gets status -1.
                            System.Collections.Generic.Dictionary<string, GMF> dictionary = this.GetSyncItems(jlj2);
                            foreach (System.Collections.Generic.KeyValuePair<string, GMF> pair in dictionary)
                            {
                                if (!pair.Value.Handled)
                                {
                                    bool flag6 = this.SetItemStatus(pair.Key, -1);
                                }
                            }
                        }
                        flag = base.EE(mmk2);
                    }
                }
                catch (System.Exception exception)
                {
                    OUK.Z(XNF.I(0x5822), exception);
                    base.UF = exception;
                    this.CB = exception.Message;
                    bool flag7 = this.CancelSession(2);
                }
                finally
                {
                    // The session is cancelled when QB is reported or the sync did not succeed;
                    // mmk is awaited before both handles are released with AB.
                    if (base.QB || !flag)
                    {
                        bool flag9 = this.CancelSession(2);
                    }
                    base.EE(mmk);
                    mmk.AB();
                    mmk2.AB();
                    if (flag)
                    {
                        this.Session.HB = false;
                    }
                    this.category = previousCategory;
                }
            }
            return flag;
        }

        protected System.Collections.Generic.Dictionary<string, GMF> GetSyncItems(ILJ status)
        {
            return this.GetItems(XNF.I(0x366E), status);
        }

        protected System.Collections.Generic.Dictionary<string, GMF> GetPendingItems(ILJ status)
        {
            return this.GetItems(XNF.I(0x1E37A), status);
        }

        /// <summary>
        /// Looks up the array stored under CPF.I of a fixed prefix and the key, and builds one GMF
        /// from each entry. Missing fields default to an empty id, an empty name, false and -1.
        /// Entries with an empty id are skipped, a repeated id keeps its last entry, and a missing
        /// array gives an empty dictionary.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, GMF> GetItems(string key, ILJ status)
        {
            object obj2 = null;
            System.Collections.Generic.Dictionary<string, GMF> dictionary = new System.Collections.Generic.Dictionary<string, GMF>();
            if (status.I(CPF.I(XNF.I(0x1E383), key), ref obj2))
            {
                GLJ alj = BVF.I(obj2);
                foreach (object obj3 in alj)
                {
                    ILJ jlj = FPF.I(obj3);
                    string str = jlj.GB(XNF.I(0x1DC53), string.Empty);
                    string name = jlj.GB(XNF.I(0x1DC62), string.Empty);
                    bool enabled = jlj.DB(XNF.I(0x1DC75), false);
                    int itemStatus = jlj.EB(XNF.I(0x1DC8A), -1);
                    if (!string.IsNullOrEmpty(str))
                    {
                        GMF gmf = new GMF(str, name, enabled, itemStatus);
                        dictionary[str] = gmf;
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// The root holds an array, syncVersion and the UTC time. The array gets one entry with a
        /// nested dictionary (-1, a CKF.abn value, -1), a string pair and a second abn value, then
        /// the record from CreateRecord. The first abn value becomes the record's anchor, so the
        /// two entries share it and the timestamp.
        /// </summary>
        private ILJ CreateSyncPlist(YEB device)
        {
            System.DateTime now = System.DateTime.UtcNow;
            ILJ jlj = new ILJ();
            GLJ alj = new GLJ();
            jlj.Add(XNF.I(0x58A7), alj);
            jlj.Add(XNF.I(0x578B), this.syncVersion);
            jlj.Add(XNF.I(0x5778), now);
            ILJ jlj2 = new ILJ();
            int index = alj.Add(jlj2);
            ILJ i = new ILJ();
            jlj2.Add(XNF.I(0x1E3AE), i);
            i.Add(XNF.I(0x1E3BD), -1);
            long o = CKF.abn();
            i.Add(XNF.I(0x1E3DA), o);
            i.Add(XNF.I(0x1E405), -1);
            jlj2.I(XNF.I(0x58DE), XNF.I(0x1E428));
            jlj2.Add(XNF.I(0x590A), CKF.abn());
            ILJ jlj4 = this.CreateRecord(now, o);
            int num2 = alj.Add(jlj4);
            return jlj;
        }

        /// <summary>
        /// Holds the timestamp twice, a true flag and the device's I.EB; a dictionary of fixed
        /// settings; an empty array; a string pair; and the anchor.
        /// </summary>
        protected ILJ CreateRecord(System.DateTime timestamp, long anchor)
        {
            ILJ jlj = new ILJ();
            ILJ i = new ILJ();
            jlj.Add(XNF.I(0x594D), i);
            i.Add(XNF.I(0x5998), timestamp);
            i.Add(XNF.I(0x59B1), timestamp);
            i.Add(XNF.I(0x1E445), true);
            i.I(XNF.I(0x59CC), this.device.I.EB);
            ILJ jlj3 = new ILJ();
            jlj.Add(XNF.I(0x5960), jlj3);
            jlj3.Add(XNF.I(0x5AA4), 0);
            jlj3.Add(XNF.I(0x59D5), false);
            jlj3.Add(XNF.I(0x59F8), false);
            jlj3.Add(XNF.I(0x5A0F), 7);
            jlj3.Add(XNF.I(0x1E458), 0);
            jlj3.Add(XNF.I(0x5A24), false);
            GLJ alj = new GLJ();
            jlj.Add(XNF.I(0x5A3F), alj);
            jlj.I(XNF.I(0x58DE), XNF.I(0x5979));
            jlj.Add(XNF.I(0x590A), anchor);
            return jlj;
        }

        /// <summary>
        /// A null plist writes nothing; otherwise it is written in binary form, and the using block
        /// disposes the stream even on failure.
        /// </summary>
        protected void WritePlist(WEB fileSystem, string path, ILJ plist)
        {
            if (plist != null)
            {
                using (KFB kfb = fileSystem.EB(path))
                {
                    plist.I(kfb, LLJ.Binary);
                }
            }
        }

        /// <summary>
        /// A null array opens no stream; otherwise the whole array is written from offset 0.
        /// </summary>
        protected void WriteFile(WEB fileSystem, string path, byte[] data)
        {
            if (data != null)
            {
                using (System.IO.Stream stream = fileSystem.EB(path))
                {
                    stream.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Makes up to two attempts, with FB read once beforehand. When RFB's EB is false, AB must
        /// succeed or false is returned at once. With FB set, it then returns Open's result,
        /// swapping the collection from DB.I around the call and restoring it in finally. In every
        /// other case it returns Session.EB. If that throws, the exception is logged, CB is called
        /// and the next attempt runs, so two throws give false.
        /// </summary>
        protected bool StartSession()
        {
            int num = 2;
            bool fB = this.Session.FB;
            for (; num > 0; num--)
            {
                if (!((RFB) this.Session).EB)
                {
                    if (!((RFB) this.Session).AB())
                    {
                        return false;
                    }
                    if (fB)
                    {
                        System.Collections.Generic.ICollection<IFB.FFB.EFB> is2 = this.Session.DB.I(XNF.I(0x1E46F));
                        try
                        {
                            return this.Open();
                        }
                        finally
                        {
                            this.Session.DB.I(is2);
                        }
                    }
                }
                try
                {
                    return this.Session.EB();
                }
                catch (System.Exception exception)
                {
                    OUK.I(XNF.I(0x1E486), exception);
                    ((RFB) this.Session).CB();
                }
            }
            return false;
        }

        protected bool IsSessionAlive()
        {
            return this.Session.EB();
        }

        protected MMK BeginFinish()
        {
            return this.Session.FB();
        }

        protected MMK BeginCommit()
        {
            return this.BeginCommit(null, DOF.I);
        }

        protected MMK BeginCommit(BKK callback, object state)
        {
            return this.Session.EB(callback, state);
        }

        protected bool TryReadStatus(out ILJ status)
        {
            return this.TryReadStatus(this.category, out status);
        }

        /// <summary>
        /// FB is started before GB is checked; if GB(category) is false, that operation is released
        /// with AB and false is returned. Otherwise the result is the EE wait, and status is parsed
        /// from the first result's IB. A status without the expected marker value becomes null, yet
        /// true is still returned.
        /// </summary>
        protected bool TryReadStatus(ZALRELIN.Device.MediaCategoryType category, out ILJ status)
        {
            MMK mmk;
            bool flag = false;
            mmk = this.Session.FB(null, DOF.I);
            status = null;
            if (this.Session.GB(category))
            {
                flag = base.EE(mmk);
                if (!flag)
                {
                    return false;
                }
                PNK pnk = mmk.RE(0);
                if (pnk != null)
                {
                    status = JOF.I(pnk.IB);
                    if ((status != null) && !string.Equals(status.GB(XNF.I(0x1E4BF), string.Empty), XNF.I(0x1E4CE)))
                    {
                        status = null;
                    }
                }
                return flag;
            }
            mmk.AB();
            return flag;
        }

        protected bool SetItemValue(string id, string value)
        {
            return this.Session.EB(id, this.category, value);
        }

        protected bool UpdateItem(string id, string path, ILJ properties, string name)
        {
            return this.Session.DB(id, this.category, path, properties, name);
        }

        protected bool SetItemState(string id, int state)
        {
            return this.Session.EB(id, this.category, state);
        }

        protected bool SetItemProgress(string id, long done, long total)
        {
            return this.Session.DB(id, this.category, done, total);
        }

        protected bool SetItemStatus(string id, int status)
        {
            return this.Session.DB(id, this.category, status);
        }

        protected bool CancelSession(int reason)
        {
            return this.Session.DB(reason);
        }

        protected bool ConfirmItem(string id)
        {
            return this.Session.EB(id);
        }

        /// <summary>
        /// Fetches the session from the device on first read and starts the keep-alive timer on
        /// every read, even after StopKeepAlive; Open replaces the field directly.
        /// </summary>
        public IFB Session
        {
            get
            {
                if (this.session == null)
                {
                    this.session = this.device.I;
                }
                this.StartKeepAlive();
                return this.session;
            }
        }

        public YEB Device
        {
            get
            {
                return this.device;
            }
        }

        protected class FMF
        {
            public string Id;
            public string Name;
            public bool Enabled;
            public int Status;
            public bool Handled;

            public FMF(string id, string name, bool enabled, int status)
            {
                this.Id = id;
                this.Name = name;
                this.Enabled = enabled;
                this.Status = status;
                this.Handled = false;
            }
        }

        protected class GMF
        {
            public string Id;
            public bool Enabled;
            public int Status;
            public string Name;
            public bool Handled;

            public GMF(string id, string name, bool enabled, int status)
            {
                this.Id = id;
                this.Name = name;
                this.Enabled = enabled;
                this.Status = status;
                this.Handled = false;
            }
        }
    }
}
