/*
 * Reads bookmark entries from a local file at a given path and replaces the bookmark list of an
 * XJF with them. Load calls VC.I with BookmarkSyncType before opening the file and VC.Z with the
 * same key afterwards. In between, Load(ASB) reads the entries and rebuilds the list.
 */
using System.Collections.Generic;

using ZALRELIN.IO;
using ZALRELIN.Device.IOS;


namespace A
{
    /// <summary>
    /// 读取书签文件。
    /// </summary>
    internal class BKF : ITK
    {
        private XJF book;
        private string dbPath;

        public BKF(XJF book, string path)
        {
            this.book = book;
            this.dbPath = path;
        }

        protected override bool I(object pra)
        {
            return Load();
        }

        private bool Load()
        {
            bool done = false;

            this.book.PS.VC.I(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.BookmarkSyncType);
            try
            {
                // 获取文件。
                using (ASB file = new FSB(this.dbPath, this.book.PS.VC.I.I))
                {
                    done = this.Load(file);
                }
            }
            finally
            {
                // This runs in finally, so the VC.Z call pairs with the earlier VC.I call even
                // when opening or reading the file throws.
                this.book.PS.VC.Z(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.BookmarkSyncType);
            }

            return done;
        }

        private bool Load(ASB file)
        {
            // 读取条目。
            IList<TRB> items = file.AB();
            // A null or empty entry list leaves the current bookmarks untouched; only a non-empty
            // list clears and replaces them.
            if (items != null)
            {
                if (items.Count > 0)
                {
                    this.book.SS.ListClear();

                    // 写入条目。
                    foreach (TRB item in items)
                    {
                        YJF bookmark = new YJF(this.book, item);
                        this.book.SS.ListAdd(bookmark);
                        bookmark.NHB();
                        bookmark.AU();
                    }
                }
            }

            // Returns true in every case, including when no entries were read.
            return true;
        }
    }
}
