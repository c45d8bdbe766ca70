/*
 * Maps device paths onto the host file system under the device's root folder and provides the
 * IFileSystem operations: file info, opening and creating streams, listing, creating and deleting
 * folders, existence checks, deleting and renaming files. Each public method first passes the path
 * through FormatPath, which returns it unchanged. It then uses the path as given if it already
 * exists on the host, and otherwise joins it to deviceRootPath. Most methods catch exceptions, log
 * them through Loger and return false, null or Stream.Null instead of throwing, so callers must
 * check results. No handles are kept between calls, and Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device.IOS.iPod
{
    /// <summary>
    /// iPodFileSystem
    /// </summary>
    public class iPodFileSystem: IFileSystem, IDisposable
    {
        /// <summary>
        /// Host folder for the device, read from ipod.DevicePath in the constructor. Paths that
        /// don't already exist on the host are combined with it.
        /// </summary>
        private string deviceRootPath;

        /// <summary>
        /// initialize
        /// </summary>
        /// <param name="ipod"></param>
        public iPodFileSystem(iPodDevice ipod)
        {
            deviceRootPath = ipod.DevicePath;
        }

        #region IFileSystem interface review
        /// <summary>
        /// get file information
        /// </summary>
        /// <param name="info"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool GetFileInfo(out DevFileInfo info, string filePath)
        {
            // Path and Name come from the caller's original filePath before any mapping, so they
            // are filled in even when the method returns false.
            info = new DevFileInfo();
            info.Path = filePath;
            info.Name = Path.GetFileName(filePath);

            string MapDevPath = String.Empty;
            FormatPath(filePath, out filePath);

            // An existing host file path is used as it is. Anything else, including an existing
            // folder, is joined to the root. Path.Combine returns its second argument unchanged
            // when that argument is rooted, so an absolute folder path still resolves to itself.
            if (File.Exists(filePath))
            {
                MapDevPath = filePath;
            }
            else
            {
                MapDevPath = Path.Combine(deviceRootPath, filePath);
            }
            
            try
            {
                // File.Exists is false for folders, so those return true with only Path and Name
                // set and Type and Size left at their defaults. A missing path returns false.
                if (File.Exists(MapDevPath))
                {
                    FileInfo file = new FileInfo(MapDevPath);

                    // Only the Directory flag is tested, so other flags such as Archive or
                    // ReadOnly do not change the type.
                    switch (file.Attributes & FileAttributes.Directory)
                    {
                        case FileAttributes.Directory:
                            info.Type = FileType.Folder;
                            break;
                        case 0:
                            info.Type = FileType.File;
                            break;
                        default:
                            throw new ArgumentException("File type：" + file.Attributes.ToString());                            
                    }
                    info.Size = file.Length;
                }
                else if (!Directory.Exists(MapDevPath))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the checks or from FileInfo is logged and returns false, the
                // same result a missing path gives.
                Loger.WriteLine("iPodFileSystem Stream  GetFileInfo(2 param) error is: " + ex.Message, LogerLevel.Error);               
                return false;
            }
        }

        /// <summary>
        /// open device file system stream
        /// </summary>
        /// <param name="fPath"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public Stream Open(string fPath, OpenMode type)
        {
            FormatPath(fPath, out fPath);

             String MapDevPath = String.Empty;

            // Same mapping as GetFileInfo: an existing host file is used directly, and anything
            // else is combined with the device root.
            if (File.Exists(fPath))
            {
                MapDevPath = fPath;
            }
            else
            {   
                MapDevPath = Path.Combine(deviceRootPath, fPath);
            }

            // Stream.Null is the failure value, and the four-argument Open compares against it
            // rather than against null. An OpenMode value not handled in the switch also returns
            // Stream.Null, without logging.
            Stream stream = Stream.Null;
            try
            {
                switch (type)
                {
                    case OpenMode.Additional:
                        // FileMode.Append creates the file if it is missing and starts writing at
                        // its end. Only write access is granted, so reading from this stream
                        // throws.
                        stream = new FileStream(MapDevPath,FileMode.Append,FileAccess.Write);                       
                        break;
                    case OpenMode.None:         /*当文件不存在时，ReadOnly 返回为空*/
                    case OpenMode.ReadOnly:
                        // FileShare.ReadWrite lets other handles read and write the file while
                        // this one is open. OpenMode.None falls through to this same read-only
                        // open.
                        stream = new FileStream(MapDevPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        break;
                    case OpenMode.ReadWrite:    /*当文件不存在时，ReadWrite 返回为空*/
                        // No FileShare is passed here, so the FileStream default of FileShare.Read
                        // applies: other handles may read, but opening it for writing elsewhere
                        // fails while this stream is open.
                        stream = new FileStream(MapDevPath, FileMode.Open, FileAccess.ReadWrite);
                        break;
                    case OpenMode.WriteNew:     /*创建文件为读写形式打开*/
                            // FileMode.Create makes the file or truncates an existing one to zero
                            // length.
                            stream = new FileStream(MapDevPath, FileMode.Create,FileAccess.ReadWrite);
                        break;
                }                
            }
            catch (Exception ex)
            {
                // FileMode.Open on a missing file throws FileNotFoundException, which lands here,
                // so ReadOnly, None and ReadWrite all return Stream.Null for a missing file.
                stream = Stream.Null;
                Loger.WriteLine("iPodFileSystem Stream Open(2 param) error is: " + ex.Message, LogerLevel.Error);               
            }

            return stream;
        }

        /// <summary>
        /// read device file
        /// </summary>
        /// <param name="fPath"></param>
        /// <param name="openMode"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public Stream Open(string fPath, OpenMode openMode, long offset, long length)
        {
            try
            {
                FormatPath(fPath, out fPath);
                String MapDevPath = String.Empty;
                
                if (File.Exists(fPath))
                {
                    MapDevPath = fPath;
                }
                else
                {   
                    MapDevPath = Path.Combine(deviceRootPath, fPath);
                }

                // The mapped path goes through the two-argument Open, which runs the same mapping
                // again and handles the open mode and any errors.
                Stream stream = Open(MapDevPath, openMode);
                if (stream != Stream.Null)
                {
                    // The using block disposes the file stream once the bytes are copied. The
                    // returned MemoryStream wraps only the buffer and starts at position 0.
                    using (stream)
                    {
                        // length sets the buffer size and is cast to int for Read, so it must fit
                        // in an int. For example, offset 100 and length 16 reads bytes 100 through
                        // 115.
                        byte[] buffer = new byte[length];
                        stream.Seek(offset, SeekOrigin.Begin);
                        // Only one Read call is made. If it returns fewer than length bytes, for
                        // example near the end of the file, the rest of the buffer stays zero and
                        // the returned stream is still length bytes long.
                        int count = stream.Read(buffer, 0, (int)length);
                        return new MemoryStream(buffer);
                    }
                }
                return Stream.Null;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iPodFileSystem Stream Open(4 param) error is: " + ex.Message, LogerLevel.Error);
                return Stream.Null;
            }
        }        

        /// <summary>
        /// create
        /// </summary>
        /// <param name="fPath"></param>
        /// <returns></returns>
        public Stream Create(string fPath)
        {
            FormatPath(fPath, out fPath);
            String MapDevPath = String.Empty;
            
            if (File.Exists(fPath))
            {
                MapDevPath = fPath;
            }
            else
            {   
                MapDevPath = Path.Combine(deviceRootPath, fPath);
            }


            try
            {
                // FileMode.Create creates the file or truncates an existing one. The caller owns
                // the returned stream and must dispose it.
                Stream stream = new FileStream(MapDevPath, FileMode.Create, FileAccess.ReadWrite);
                return stream;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iPodFileSystem Stream Stream Create(1 param) error is: " + ex.Message, LogerLevel.Error);
                return Stream.Null;
            }
        }

        /// <summary>
        /// 获取目录下所有文件
        /// </summary>
        /// <param name="fPath"></param>
        /// <returns></returns>
        public string[] GetFiles(string fPath)
        {
            FormatPath(fPath, out fPath);
               
            String MapDevPath = String.Empty;
            // Listing methods test the unmapped path with Directory.Exists rather than
            // File.Exists, because the target is a folder.
            if (Directory.Exists(fPath))
            {
                MapDevPath = fPath;
            }
            else
            {
                 MapDevPath = Path.Combine(deviceRootPath, fPath);
            }
           
            try
            {
                if (Directory.Exists(MapDevPath))
                {
                    List<string> list = new List<string>();

                    DirectoryInfo devicePath = new DirectoryInfo(MapDevPath);
                    // Only the top level is searched, and full host paths are returned rather than
                    // device-relative ones.
                    foreach (FileInfo f in devicePath.GetFiles("*", SearchOption.TopDirectoryOnly))
                    {
                        list.Add(f.FullName);
                    }                    
                    return list.ToArray();
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iPodFileSystem Stream  GetFiles(1 param) error is: " + ex.Message, LogerLevel.Error);
                return null;
            }
            // A missing folder returns null here, the same as an error, whereas GetDirectories and
            // the two-argument GetFiles return an empty array.
            return null;
        }

        /// <summary>
        /// 获取子文件夹
        /// </summary>
        /// <param name="fPath"></param>
        /// <returns></returns>
        public string[] GetDirectories(string fPath)
        {
            FormatPath(fPath, out fPath);
           
            String MapDevPath = String.Empty;
            if (Directory.Exists(fPath))
            {
                MapDevPath = fPath;
            }
            else
            {
                MapDevPath = Path.Combine(deviceRootPath, fPath);
            }

            try
            {
                List<string> list = new List<string>();
                // A missing folder leaves the list empty, so the caller gets an empty array rather
                // than null.
                if (Directory.Exists(MapDevPath))
                {
                    DirectoryInfo devicePath = new DirectoryInfo(MapDevPath);
                    foreach (DirectoryInfo dir in devicePath.GetDirectories("*", SearchOption.TopDirectoryOnly))
                    {
                        list.Add(dir.FullName);
                    }
                }

                return list.ToArray();
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iPodFileSystem Stream  GetDirectories(1 param) error is: " + ex.Message, LogerLevel.Error);
                return null;
            }
        }

        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="fPath"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public string[] GetFiles(string fPath, FileType fileType)
        {
            FormatPath(fPath, out fPath);
               
            String MapDevPath = String.Empty;
            if (Directory.Exists(fPath))
            {
                MapDevPath = fPath;
            }
            else
            {
                MapDevPath = Path.Combine(deviceRootPath, fPath);
            }

            try
            {
                List<string> list = new List<string>();
                if (Directory.Exists(MapDevPath))
                {
                    DirectoryInfo devicePath = new DirectoryInfo(MapDevPath);
                    // A FileType other than File or Folder leaves the list empty, so an empty
                    // array is returned.
                    switch (fileType)
                    {
                        case FileType.File:    /*列出文件夹中的文件*/
                            foreach (FileInfo file in devicePath.GetFiles("*", SearchOption.TopDirectoryOnly))
                            {
                                list.Add(file.FullName);
                            }
                            break;
                        case FileType.Folder:  /*列出文件夹中的子文件夹*/
                            foreach (DirectoryInfo dir in devicePath.GetDirectories("*", SearchOption.TopDirectoryOnly))
                            {
                                list.Add(dir.FullName);
                            }

                            break;
                    }
                }
                return list.ToArray();
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iPodFileSystem Stream  GetFiles(2 param) error is: " + ex.Message, LogerLevel.Error);           
                return null;
            }
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="fPath"></param>
        /// <returns></returns>
        public bool CreateDirectory(string fPath)
        {
            try
            {
                FormatPath(fPath, out fPath);
                String MapDevPath = String.Empty;
               
                // The path is always combined with the root, with no existence check first. A
                // rooted fPath therefore resolves to itself.
                MapDevPath = Path.Combine(deviceRootPath, fPath);
                // Directory.CreateDirectory creates every missing parent and does not fail when
                // the folder already exists, so that case also returns true.
                Directory.CreateDirectory(MapDevPath);

                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iPodFileSystem  CreateDirectory(1 param) error is: " + ex.Message, LogerLevel.Error);           
                return false;
            }
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="fPath"></param>
        /// <returns></returns>
        public bool DeleteDirectory(string fPath)
        {
            try
            {
                FormatPath(fPath, out fPath);

                String MapDevPath = String.Empty;
                if (Directory.Exists(fPath))
                {
                    MapDevPath = fPath;
                }
                else
                {
                    MapDevPath = Path.Combine(deviceRootPath, fPath);
                }

                if (Directory.Exists(MapDevPath))
                {
                    // The recursive flag deletes every file and subfolder inside as well. A folder
                    // that doesn't exist returns false instead.
                    Directory.Delete(MapDevPath, true);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iPodFileSystem  DeleteDirectory(1 param) error is: " + ex.Message, LogerLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// 判断文件夹是否存在
        /// </summary>
        /// <param name="fPath"></param>
        /// <returns></returns>
        public bool DirectoryExists(string fPath)
        {        
            // There is no try block here or in FileExists, so an exception from Path.Combine
            // reaches the caller instead of being logged.
            FormatPath(fPath, out fPath);

            String MapDevPath = String.Empty;
            if (Directory.Exists(fPath))
            {
                MapDevPath = fPath;
            }
            else
            {
                MapDevPath = Path.Combine(deviceRootPath, fPath);
            }

            return Directory.Exists(MapDevPath);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fPath"></param>
        /// <returns></returns>
        public bool DeleteFile(string fPath)
        {
            try
            {
                FormatPath(fPath, out fPath);

                String MapDevPath = String.Empty;
                if (File.Exists(fPath))
                {
                    MapDevPath = fPath;
                }
                else
                {
                    MapDevPath = Path.Combine(deviceRootPath, fPath);
                }

                // Only files are deleted. A folder path fails File.Exists and returns false.
                if (File.Exists(MapDevPath))
                {
                    File.Delete(MapDevPath);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iPodFileSystem  DeleteFile(1 param) error is: " + ex.Message, LogerLevel.Error);        
                return false;
            }
        }

        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        /// <param name="fPath"></param>
        /// <returns></returns>
        public bool FileExists(string fPath)
        {
            FormatPath(fPath, out fPath);           

            String MapDevPath = String.Empty;
            if (File.Exists(fPath))
            {
                MapDevPath = fPath;
            }
            else
            {
                MapDevPath = Path.Combine(deviceRootPath, fPath);
            }

            return File.Exists(MapDevPath);
        }

        /// <summary>
        /// 文件重命名
        /// </summary>
        /// <param name="fPath"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Rename(string fPath, string name)
        {
            FormatPath(fPath, out fPath);

            String MapDevPath = String.Empty;
            if (File.Exists(fPath))
            {
                MapDevPath = fPath;
            }
            else
            {
                MapDevPath = Path.Combine(deviceRootPath, fPath);
            }

            // Folders and missing paths fail this check and return false, so only files can be
            // renamed.
            if (File.Exists(MapDevPath))
            {
                try
                {
                    // The file stays in its own folder and keeps its extension, so name should not
                    // include one. For example, Music/a.mp3 renamed with "b" becomes Music/b.mp3,
                    // but with "b.mp3" it becomes Music/b.mp3.mp3.
                    string dir = Path.GetDirectoryName(MapDevPath);
                    string extent = Path.GetExtension(MapDevPath);
                    string newMapDevPath = Path.Combine(dir, name+extent);

                    File.Move(MapDevPath, newMapDevPath);                
                    return true;
                }
                catch (Exception)
                {
                    // A failed move, for example when the target name already exists, returns
                    // false without logging, unlike the other methods.
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// No handles are held between calls, so there is nothing to release.
        /// </summary>
        public void Dispose()
        { }

        #endregion

        /// <summary>
        /// Copies srcPath to dstPath unchanged. Every public method calls it before mapping, so
        /// each caller's path passes through as given.
        /// </summary>
        private void FormatPath(string srcPath, out string dstPath)
        {
            dstPath = srcPath;
        }
    }
}
