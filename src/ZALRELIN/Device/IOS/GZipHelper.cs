/*
 * Decompresses a gzip stream into a single output file, optionally reporting percentage progress
 * through a ProgressChangedEventHandler. Every public overload funnels into the four-argument
 * UnZipStream, filling in the 65536-byte default buffer when no size is given. The file-path
 * overload opens the source itself and closes it once decompression ends. The target's directory
 * is created if needed, and any existing file at the target path is overwritten.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
 

namespace ZALRELIN.Device.IOS
{
    public static class GZipHelper
    {
        private const int BUFFER_SIZE = 65536;

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="sourceZipFile">压缩文件</param>
        /// <param name="unZipFile">解压文件的全路径</param>
        /// <returns></returns>
        public static bool UnZipFile(string sourceZipFile,string unZipFile,ProgressChangedEventHandler progressEvent)
        {
            // The source is opened read-only and disposed after UnZipStream returns, even if
            // decompression throws.
            using (Stream sourceStream = File.OpenRead(sourceZipFile))
            {
               return UnZipStream(sourceStream, unZipFile, progressEvent);
            }




        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="sourceStream">压缩文件的流</param>
        /// <param name="unZipFile">解压文件的全路径</param>
        /// <returns></returns>
        public static bool UnZipFile(Stream sourceStream, string unZipFile, ProgressChangedEventHandler progressEvent)
        {
            return UnZipStream(sourceStream, unZipFile, BUFFER_SIZE, progressEvent);
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="sourceStream">压缩文件</param>
        /// <param name="unZipFile">解压文件的全路径</param>
        /// <param name="bufferSize">读取压缩文件的缓存大小 需要测试 这个参数对解压速度并没明显影响</param>
        /// <returns></returns>
        public static bool UnZipFile(Stream sourceStream,string unZipFile,int bufferSize, ProgressChangedEventHandler progressEvent)
        {
            return UnZipStream(sourceStream, unZipFile,bufferSize,progressEvent);
        }

        /// <summary>
        /// 解压流
        /// </summary>
        /// <param name="inStream">压缩数据流</param>
        /// <param name="UnZipPath">解压文件的全路径</param>
        /// <param name="progressEvent">进度变化事件</param>
        /// <returns></returns>
        static public bool UnZipStream(Stream inStream, string UnZipPath, ProgressChangedEventHandler progressEvent)
        {
            return UnZipStream(inStream, UnZipPath,BUFFER_SIZE,progressEvent);
        }
       

        /// <summary>
        /// 解压流
        /// </summary>
        /// <param name="inStream">压缩数据流</param>
        /// <param name="UnZipPath">解压文件的全路径</param>
        /// <param name="bufferSize">读取压缩文件的缓存大小 需要测试 这个参数对解压速度并没明显影响</param>
        /// <param name="progressEvent">进度变化事件</param>
        /// <returns></returns>
        static public bool UnZipStream(Stream inStream, string UnZipPath, int bufferSize,ProgressChangedEventHandler progressEvent)
        {
            // A null stream or an empty path returns false before any directory or file is
            // created.
            if (inStream == null || string.IsNullOrEmpty(UnZipPath))
                return false;

            bool sucessed = false;

            // Without leaveOpen, disposing the GZipStream also closes inStream, so a
            // caller-supplied stream is closed when this method finishes.
            using (GZipStream zipStream = new GZipStream(inStream, CompressionMode.Decompress))
            {

                // One buffer is reused for every read; its size caps how many decompressed bytes a
                // single Read can return.
                byte[] data = new byte[bufferSize];


                // Missing parent folders are created first so that the FileStream below can create
                // the target file.
                string directoryName = Path.GetDirectoryName(UnZipPath);
                if (!Directory.Exists(directoryName))
                {
                    DirectoryInfo di = Directory.CreateDirectory(directoryName);
                }


                if (!String.IsNullOrEmpty(UnZipPath))
                {
                    // FileMode.Create truncates an existing file, so an exception partway through
                    // can leave a partial file at the target path.
                    using (FileStream writeStream = new FileStream(UnZipPath, FileMode.Create))
                    {
                        int size;
                        long totalLen = 0L;
                        long curLen = 0L;
                        try
                        {
                            // totalLen stays 0 unless the stream reports a seekable length. A
                            // failure while reading that length is swallowed and also leaves it at
                            // 0.
                            if (zipStream.CanSeek)
                            {
                                totalLen = zipStream.Length;//这里 有时候会报 不知名的错误
                            }
                        }
                        catch
                        {
                        }

                        do
                        {

                            // Read returns 0 only at the end of the decompressed data, which ends
                            // the loop.
                            size = zipStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                curLen += size;
                                writeStream.Write(data, 0, size);

                                // Progress is raised only when there is a handler and a known
                                // total, with a null sender. For example, 32768 of 131072 bytes
                                // gives (32768/131072)*100 = 25.
                                if (progressEvent != null && totalLen > 0)
                                {
                                    int percentage = (int)(((double)curLen / totalLen) * 100);
                                    ProgressChangedEventArgs args = new ProgressChangedEventArgs(percentage, null);
                                    progressEvent.Invoke(null, args);
                                }

                            }
                            else
                                break;


                        } while (size > 0);


                        // With a known total, at least that many bytes must have been written.
                        // With totalLen at 0, the test holds whenever the loop completes.
                        // Exceptions from reading or writing propagate to the caller rather than
                        // producing false.
                        sucessed = (curLen >= totalLen);

                    }


                }



            }

            return sucessed;

        }

    }
}
