/*
 * Walks a device folder tree from a start path through the FileManager and reports every path that
 * contains the search key, ignoring case, to the page-read handler. OnWork starts the recursive
 * walk once. Each listing of files or of subfolders is matched and reported as its own batch, so
 * the caller gets many partial results rather than one total. IsCancelled is checked between
 * entries and between subfolders.
 */
using System;
using System.Collections.Generic;
namespace ZALRELIN.Device.IOS
{
    internal class FileSearchTask : AsyncTask
    {
        private FileManager fileManager;

        string SearchPath;//搜索起点

        string SearchKey;//搜索关键字

        SyncPageReadHandler ReadHandle;

        public FileSearchTask(FileManager fileManager,string searchPath,string key, SyncPageReadHandler readHandle, SyncCompletedHandler completed, object userState):base(completed,userState)
        {
            this.fileManager = fileManager;

            this.SearchPath = searchPath;

            this.SearchKey = key;

            this.ReadHandle = readHandle;
        }

        /// <summary>
        /// Returns true even when the walk was cancelled; all results have already been delivered
        /// through ReadHandle by then.
        /// </summary>
        protected override bool OnWork(object userState)
        {
            SearchFile(SearchPath);      

            return true;
        }


        private void CompareSearchKey(IDeviceFileInfo[] allFiles)
        {   
            // Nothing is reported for a null or empty listing or an empty key.
            if (allFiles != null && allFiles.Length > 0 && !string.IsNullOrEmpty(this.SearchKey))
            {
                List<string> filePaths = new List<string>();
                int count = 0;
                SyncPageReadEventArgs e;
                for (int i = 0; i < allFiles.Length; i++)
                {
                    if (IsCancelled)
                    {
                        break;
                    }
                    // A plain substring test on the whole path with both sides lowered; e.g. key
                    // "Doc" matches "/a/MyDocs/x.txt".
                    if (allFiles[i].Path.ToLower().Contains(this.SearchKey.ToLower()))
                    {
                        count++;
                        filePaths.Add(allFiles[i].Path);
                    }       
                }
                // Every batch goes out with the same leading arguments 0, 1, 0, so a listing with
                // no matches still calls the handler with count 0 and an empty list.
                e = new SyncPageReadEventArgs(0, 1, 0, count, filePaths);

                if (this.ReadHandle != null)
                {                    
                    this.ReadHandle(this.userState,e);
                }
            }                  
        }

        /// <summary>
        /// Searches depth-first: the files of this folder first, then the folder names, then each
        /// subfolder. There is no depth limit; cancellation stops the matching loop and the
        /// recursion into further subfolders.
        /// </summary>
        private void SearchFile(string path)
        {
            //首先获取文件搜索
            IDeviceFileInfo[] files = fileManager.GetFiles(path);

            if (files != null)
            {
                CompareSearchKey(files);
            }

            //遍历子目录
            IDeviceFileInfo[] directorys = fileManager.GetDirectories(path);

            if (directorys != null)
            {
                // Folder paths are matched too, so a matching folder is reported before its
                // contents are searched.
                CompareSearchKey(directorys);

                for (int i = 0; i < directorys.Length && !IsCancelled; i++)
                {
                    SearchFile(directorys[i].Path);
                }
            }          
        }
    }
}
