/*
 * Runs a recursive, case-insensitive name search as a task. Starting at rootPath, each folder's
 * files and then its subfolders are tested for the search text, and each batch's matches go to
 * resultHandler before the search descends into every subfolder in order.
 */
using System;
using System.Collections.Generic;

namespace A
{
    class SVV : YMN
    {
        private QJV fileSystem;
        private string rootPath;
        private string searchText;
        private VJP resultHandler;
        public SVV(QJV fileSystem, string rootPath, string searchText, VJP resultHandler, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(completed, state)
        {
            this.fileSystem = fileSystem;
            this.rootPath = rootPath;
            this.searchText = searchText;
            this.resultHandler = resultHandler;
        }
        /// <summary>
        /// Always reports success; matches reach the caller only through resultHandler, never
        /// through the return value.
        /// </summary>
        protected override bool I(object state)
        {
            SearchFolder(rootPath);
            return true;
        }
        private void MatchItems(ZMP[] items)
        {
            if (items != null)
            {
                int count = items.Length;
                if (count > 0)
                {
                    // An empty search text reports nothing, not even empty batches. Otherwise each
                    // nonempty batch is reported once, with a count of 0 when nothing matched.
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        List<string> uris = new List<string>();

                        int matches = 0;
                        for (int i = 0; i < items.Length; i++)
                        {
                            // ZL ends only the current batch, whose partial matches are still
                            // reported; SearchFolder keeps descending.
                            if (base.ZL)
                                break; 
                            
                            // Both sides are lower-cased, so the text "SONG" matches "My
                            // Song.mp3".
                            if (items[i].Z.ToLower().Contains(searchText.ToLower()))
                            {
                                matches++;
                                uris.Add(items[i].Z);
                            }
                        }
                        OJP eventArgs = new OJP(0, 1, 0, matches, uris);
                        if (resultHandler != null)
                        {
                            resultHandler(base.Z, eventArgs);
                        }
                    }
                }
            }
        }
        private void SearchFolder(string path)
        {
            ZMP[] files = fileSystem.ZL(path);
            if (files != null)
            {
                MatchItems(files);
            }
            ZMP[] folders = fileSystem.GL(path);
            if (folders != null)
            {
                MatchItems(folders);
                int count = folders.Length;
                for (int i = 0; i < count; i++)
                {
                    ZMP folder = folders[i];
                    SearchFolder(folder.Z);
                }
            }
        }
    }
}
