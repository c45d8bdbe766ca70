using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Safari's History.plist (before iOS 8): the pages are the dictionaries of the
    /// "WebHistoryDates" array, latest first, each with its url under the empty key, "title",
    /// "visitCount" and "lastVisitedDate" (seconds since 2001 written as text). A page's id is its
    /// place in the file as read (1 for the first). Changes are written back to the file at
    /// EndUpdate, in the file's own format.
    /// </summary>
    public class BrowserHistoryPList : IBrowserHistoryDB
    {
        private const string DatesKey = "WebHistoryDates";
        private const string UrlKey = "";
        private const string TitleKey = "title";
        private const string VisitCountKey = "visitCount";
        private const string LastVisitedKey = "lastVisitedDate";

        private readonly string path;
        private readonly Version version;
        private readonly bool writable;
        private NSDictionary root;
        private NSArray dates;
        private NSPropertyListFormat format = NSPropertyListFormat.Binary;
        private bool changed;

        /// <summary>The plist at <paramref name="path"/>; only a writable one takes changes.</summary>
        public BrowserHistoryPList(string path, Version version, bool writable)
        {
            this.path = path;
            this.version = version;
            this.writable = writable;
        }

        /// <summary>The system version of the device the file comes from.</summary>
        public Version Version
        {
            get { return version; }
        }

        public bool Exists
        {
            get { return File.Exists(path); }
        }

        /// <summary>Every page of the file, in its order.</summary>
        public IEnumerable<BaseBrowserHistoryRecord> GetItems()
        {
            List<BaseBrowserHistoryRecord> list = new List<BaseBrowserHistoryRecord>();
            NSArray pages = Load();
            for (int i = 0; i < pages.Count; i++)
            {
                NSDictionary page = pages[i] as NSDictionary;
                if (page == null)
                {
                    continue;
                }
                BaseBrowserHistoryRecord record = new BaseBrowserHistoryRecord();
                record.id = i + 1;
                record.url = Get(page, UrlKey);
                record.title = Get(page, TitleKey);
                record.visitcount = page.TryGetValue<int>(VisitCountKey, 0);
                double seconds;
                string visited = Get(page, LastVisitedKey);
                record.visittime = double.TryParse(visited, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)
                    ? DateTimeUtils.DateTimeFrom2001(seconds) : DateTime.MinValue;
                list.Add(record);
            }
            return list;
        }

        /// <summary>
        /// Writes the page by its state: an added page goes first in the file, a changed one is
        /// found by its url as read (or its id) and rewritten, a deleted one is removed. Gives the
        /// pages changed.
        /// </summary>
        public int UpdateItem(BaseBrowserHistory<BaseBrowserHistoryRecord> item)
        {
            CheckWritable();
            NSArray pages = Load();
            BaseBrowserHistoryRecord record = item.Record;
            switch (item.ItemState)
            {
            case DataItemState.Added:
                {
                    NSDictionary page = new NSDictionary();
                    Fill(page, record);
                    pages.Insert(0, page);
                    changed = true;
                    return 1;
                }
            case DataItemState.Modified:
                {
                    NSDictionary page = Find(pages, item.OriginalRecord ?? record);
                    if (page == null)
                    {
                        return 0;
                    }
                    Fill(page, record);
                    changed = true;
                    return 1;
                }
            case DataItemState.Deleted:
                {
                    NSDictionary page = Find(pages, item.OriginalRecord ?? record);
                    if (page == null)
                    {
                        return 0;
                    }
                    pages.Remove(page);
                    changed = true;
                    return 1;
                }
            default:
                return 0;
            }
        }

        /// <summary>Removes every page; gives the number removed.</summary>
        public int ClearAll()
        {
            CheckWritable();
            NSArray pages = Load();
            int count = pages.Count;
            pages.Clear();
            changed = true;
            return count;
        }

        /// <summary>Reads the file, so the writes up to EndUpdate apply to what it holds now.</summary>
        public void BeginUpdate()
        {
            CheckWritable();
            Load();
        }

        /// <summary>Writes the file when a page changed since it was read.</summary>
        public void EndUpdate()
        {
            if (changed && root != null)
            {
                root.Save(path, format);
                changed = false;
            }
        }

        /// <summary>Writes the pending changes (see EndUpdate).</summary>
        public void Dispose()
        {
            EndUpdate();
        }

        /// <summary>The pages array, read from the file on first use; empty for a missing file.</summary>
        private NSArray Load()
        {
            if (dates == null)
            {
                root = null;
                if (File.Exists(path))
                {
                    byte[] head = new byte[8];
                    using (FileStream stream = File.OpenRead(path))
                    {
                        stream.Read(head, 0, head.Length);
                    }
                    format = System.Text.Encoding.ASCII.GetString(head).StartsWith("bplist", StringComparison.Ordinal)
                        ? NSPropertyListFormat.Binary : NSPropertyListFormat.Xml;
                    root = NSDictionary.FromFile(path);
                }
                if (root == null)
                {
                    root = new NSDictionary();
                    root["WebHistoryFileVersion"] = 1;
                }
                dates = root.CheckAddArray(DatesKey);
            }
            return dates;
        }

        private static NSDictionary Find(NSArray pages, BaseBrowserHistoryRecord record)
        {
            foreach (object value in pages)
            {
                NSDictionary page = value as NSDictionary;
                if (page != null && string.Equals(Get(page, UrlKey), record.url, StringComparison.Ordinal))
                {
                    return page;
                }
            }
            if (record.id > 0 && record.id <= pages.Count)
            {
                return pages[record.id - 1] as NSDictionary;
            }
            return null;
        }

        private static void Fill(NSDictionary page, BaseBrowserHistoryRecord record)
        {
            DateTime time = record.visittime == DateTime.MinValue ? DateTime.Now : record.visittime;
            page[UrlKey] = record.url ?? string.Empty;
            page[TitleKey] = record.title ?? string.Empty;
            page[VisitCountKey] = Math.Max(record.visitcount, 1);
            page[LastVisitedKey] = DateTimeUtils.ToEpoch2001(time).ToString("0.0", CultureInfo.InvariantCulture);
        }

        private static string Get(NSDictionary page, string key)
        {
            object value;
            return page.TryGetValue(key, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        private void CheckWritable()
        {
            if (!writable)
            {
                throw new InvalidOperationException("The history file was opened read-only: " + path);
            }
        }
    }
}
