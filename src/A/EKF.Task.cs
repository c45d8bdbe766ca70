using System.Collections.Generic;

using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device;
using ZALRELIN.IO;
using ZALRELIN.Device.IOS.Protocols.Data;
using ZALRELIN.Device.IOS;


namespace A
{
    /// <summary>
    /// 加载书签。
    /// </summary>
    internal class EKF : NBF
    {
        private XJF book;
        /// <summary>
        /// Filled by OnReceive across both requests and read once by UpdateBookmarks.
        /// </summary>
        private Dictionary<int, BookmarkEntityRecord> bookmarks = new Dictionary<int, BookmarkEntityRecord>();

        public EKF(XJF book, SyncCompletedHandler completed, object pra)
            : base(book.PS.VC, completed, pra)
        {
            this.book = book;
        }

        protected override bool I(object pra)
        {
            // 加载书签项目。
            bool done = true;

            // 书签命令。
            JBF beginCom = this.VF;
            if (beginCom.BB())
            {
                // 使用语句以保证结束同步数据。
                using (KBF book = beginCom.GB)
                {
                    List<MBF> syncComs = new List<MBF>(4);

                    // 加载数据。
                    syncComs.Add(new MBF(beginCom, book.CB,
                        this.OnReceive, WZF.I));
                    syncComs.Add(new MBF(beginCom, book.DB,
                        this.OnReceive, WZF.I));

                    foreach (MBF syncCom in syncComs)
                    {
                        // The non-short-circuit & lets the second request run even after the first
                        // fails, while any failure still makes done false.
                        done = done & this.UE(syncCom);
                    }
                }

                // 更新书签。
                this.UpdateBookmarks();

            }

            // If BB returns false, nothing is requested, the list is not rebuilt, and done stays
            // true.
            return done;
        }

        private void UpdateBookmarks()
        {
            // Clearing first makes the list hold only records from this load before OHB and
            // AcceptChanges run over it.
            this.book.SS.ListClear();
            foreach (BookmarkEntityRecord record in this.bookmarks.Values)
            {
                YJF bookmark = new YJF(this.book, record);
                this.book.SS.ListAdd(bookmark);
            }
            this.book.SS.OHB();

            this.book.SS.AcceptChanges();
        }

        private void OnReceive(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.Success)
            {
                VQK query = e.SyncResult as VQK;
                if (query != null)
                {
                    if (query.I == WQK.PB)
                    {
                        if (query.I.Count > 2)
                        {
                            TQK data = query.I[2] as TQK;
                            if (data != null)
                            {
                                ARK transfer = new ARK();
                                foreach (KeyValuePair<string, object> pair in data)
                                {
                                    // OB and PB entries are converted the same way: the value goes
                                    // through RAG.I, ARK turns it into a BookmarkEntityRecord, and
                                    // the pair key goes into Z. Other kinds are skipped.
                                    // Dictionary.Add throws if two entries share the same I.
                                    switch (GPF.I(pair))
                                    {
                                        case GPF.FPF.OB:
                                            BookmarkEntityRecord rec
                                                = (BookmarkEntityRecord)transfer.I(
                                                    RAG.I(pair.Value), typeof(BookmarkEntityRecord));
                                            rec.Z = pair.Key;
                                            this.bookmarks.Add(rec.I, rec);
                                            break;
                                        case GPF.FPF.PB:
                                            BookmarkEntityRecord rec1
                                                 = (BookmarkEntityRecord)transfer.I(
                                                     RAG.I(pair.Value), typeof(BookmarkEntityRecord));
                                            rec1.Z = pair.Key;
                                            this.bookmarks.Add(rec1.I, rec1);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
