using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.BlockedList
{
    /// <summary>
    /// The local copy of com.apple.cmfsyncagent.plist, which holds the blocked numbers:
    /// __kCMFBlockListStoreTopLevelKey / __kCMFBlockListStoreArrayKey is an array of entries with
    /// the number, its unformatted form, its country code and the entry type. Changes are written
    /// to the file by Commit, with the store revision counted up.
    /// </summary>
    internal class BlockedListDB : IBlockedListDB, IDisposable
    {
        private const string TopLevelKey = "__kCMFBlockListStoreTopLevelKey";
        private const string ArrayKey = "__kCMFBlockListStoreArrayKey";
        private const string RevisionKey = "__kCMFBlockListStoreRevisionKey";
        private const string NumberKey = "__kCMFItemPhoneNumberNumberKey";
        private const string UnformattedKey = "__kCMFItemPhoneNumberUnformattedKey";
        private const string CountryCodeKey = "__kCMFItemPhoneNumberCountryCodeKey";
        private const string TypeKey = "__kCMFItemTypeKey";

        private readonly string path;
        private readonly Version osVersion;
        private readonly bool writable;
        private NSDictionary content;
        private bool changed;

        public BlockedListDB(string path, Version osVersion, bool writable)
        {
            this.path = path;
            this.osVersion = osVersion;
            this.writable = writable;
        }

        public bool Exists
        {
            get { return File.Exists(path) && new FileInfo(path).Length > 0; }
        }

        /// <summary>Size in bytes of the file; 0 when there is none.</summary>
        public long GetDBSize()
        {
            FileInfo file = new FileInfo(path);
            return file.Exists ? file.Length : 0L;
        }

        /// <summary>
        /// The blocked numbers in the order of the file; their ids count from 1.
        /// </summary>
        public IEnumerable<IOSBlockedCallItemRecord> GetItems()
        {
            List<IOSBlockedCallItemRecord> records = new List<IOSBlockedCallItemRecord>();
            NSArray entries = GetEntries(false);
            if (entries == null)
            {
                return records;
            }
            foreach (object entry in entries)
            {
                NSDictionary dict = entry as NSDictionary;
                if (dict == null)
                {
                    continue;
                }
                IOSBlockedCallItemRecord record = new IOSBlockedCallItemRecord();
                record.id = records.Count + 1;
                record.number = dict.TryGetString(NumberKey);
                record.unCanonNumber = dict.TryGetString(UnformattedKey);
                record.countryCode = dict.TryGetString(CountryCodeKey);
                records.Add(record);
            }
            return records;
        }

        public int UpdateItem(BlockedCallItem item, string regionName)
        {
            NSArray entries = GetEntries(true);
            switch (item.ItemState)
            {
                case DataItemState.Added:
                    {
                        NSDictionary dict = new NSDictionary();
                        dict[NumberKey] = item.Record.number ?? string.Empty;
                        dict[UnformattedKey] = item.Record.unCanonNumber ?? item.Record.number ?? string.Empty;
                        dict[CountryCodeKey] = (string.IsNullOrEmpty(item.Record.countryCode) ? (regionName ?? string.Empty) : item.Record.countryCode).ToLowerInvariant();
                        dict[TypeKey] = 0;
                        entries.Add(dict);
                        changed = true;
                        return 1;
                    }
                case DataItemState.Modified:
                    {
                        NSDictionary dict = FindEntry(entries, item.OriginalRecord.number);
                        if (dict == null)
                        {
                            return 0;
                        }
                        dict[NumberKey] = item.Record.number ?? string.Empty;
                        dict[UnformattedKey] = item.Record.unCanonNumber ?? item.Record.number ?? string.Empty;
                        changed = true;
                        return 1;
                    }
                case DataItemState.Deleted:
                    {
                        NSDictionary dict = FindEntry(entries, item.OriginalRecord.number);
                        if (dict == null)
                        {
                            return 0;
                        }
                        entries.Remove(dict);
                        changed = true;
                        return 1;
                    }
                default:
                    return 0;
            }
        }

        public long ClearAll()
        {
            NSArray entries = GetEntries(true);
            long count = entries.Count;
            entries.Clear();
            changed = true;
            return count;
        }

        /// <summary>
        /// Writes the changes (as a binary plist) with the revision counted up; nothing when
        /// nothing changed.
        /// </summary>
        public void Commit()
        {
            if (!changed)
            {
                return;
            }
            if (!writable)
            {
                throw new InvalidOperationException("The blocked list is open for reading.");
            }
            NSDictionary top = content.CheckAddDict(TopLevelKey);
            top[RevisionKey] = top.TryGetValue<long>(RevisionKey, 0L) + 1;
            content.Save(path, NSPropertyListFormat.Binary);
            changed = false;
        }

        public void Dispose()
        {
            content = null;
        }

        private static NSDictionary FindEntry(NSArray entries, string number)
        {
            foreach (object entry in entries)
            {
                NSDictionary dict = entry as NSDictionary;
                if (dict != null && string.Equals(dict.TryGetString(NumberKey), number))
                {
                    return dict;
                }
            }
            return null;
        }

        /// <summary>
        /// The array of entries; with <paramref name="create"/> a missing file or array is made
        /// empty, otherwise null is given for it.
        /// </summary>
        private NSArray GetEntries(bool create)
        {
            if (content == null)
            {
                if (Exists)
                {
                    content = NSDictionary.FromFile(path);
                }
                if (content == null)
                {
                    if (!create)
                    {
                        return null;
                    }
                    content = new NSDictionary();
                }
            }
            if (create)
            {
                return content.CheckAddDict(TopLevelKey).CheckAddArray(ArrayKey);
            }
            NSDictionary topLevel = content.TryGetDict(TopLevelKey);
            return topLevel == null ? null : topLevel.TryGetArray(ArrayKey, null);
        }
    }
}
