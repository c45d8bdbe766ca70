/*
 * Reads an iOS app package, which is a zip archive, and exposes its bundle identifier, display
 * name, version, artwork bytes and byte size. The constructors open or accept the archive stream
 * and record its length. Decode must run before the string and icon properties have data: it scans
 * the zip for the plist and artwork entries by bare file name, parses the plist into a dictionary
 * and copies the artwork into a byte array. Disposing the decoder disposes the source stream,
 * including one passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Xml = ZALRELIN.Serialization;
using ICSharpCode.SharpZipLib.Zip;

namespace ZALRELIN.Device.IOS
{
    public class IpaDecoder : IDisposable
    {
        private const string DATA_FILENAME = "Info.plist";
        private const string ARTWORK_FILENAME = "iTunesArtwork";
        private Stream source;
        private long packageSize;
        private Xml.NSDictionary dataDic;
        private byte[] artwork;
        #region 构造函数
        public IpaDecoder(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                throw new ArgumentNullException("filePath");
            }
            source = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            // Stream.Length needs a seekable stream, so a non-seekable stream makes construction
            // throw.
            packageSize = source.Length;
        }//IpaDecoder
        public IpaDecoder(Stream stream)
        {
            if (stream == null || !stream.CanRead)
            {
                throw new ArgumentNullException("stream");
            }
            source = stream;
            packageSize = source.Length;
        }//IpaDecoder
        #endregion
        ~IpaDecoder()
        { Dispose(false); }
        protected virtual void Dispose(bool disposing)
        {
            // The decoder owns the source stream in both constructors and closes it here, so a
            // caller's stream cannot be reused afterwards.
            if (source != null)
                source.Dispose();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// 解析IPA包
        /// </summary>
        /// <returns></returns>
        public bool Decode()
        {
            using (ZipFile zipFile = new ZipFile(source))
            {
                using (Stream stream = GetDataStream(zipFile, DATA_FILENAME))
                {
                    if (stream != null)
                        dataDic = Xml.NSDictionary.FromStream(stream);
                }
                using (Stream stream = GetDataStream(zipFile, ARTWORK_FILENAME))
                {
                    if (stream != null)
                    using (var memStream = new MemoryStream())
                    {
                        StreamHelper.CopyTo(stream, memStream);
                        // When the buffer is exactly full, GetBuffer returns it without the extra
                        // copy ToArray makes; otherwise ToArray trims the unused capacity.
                        if (memStream.Capacity == memStream.Length)
                            this.artwork = memStream.GetBuffer();
                        else
                            this.artwork = memStream.ToArray();
                    }
                }
            }

            return dataDic != null;
        }//Decode
        /// <summary>
        /// Returns the first entry in archive order whose last path segment equals fileName, in any
        /// folder, so "Payload/X.app/Info.plist" matches "Info.plist"; returns null if none
        /// matches.
        /// </summary>
        private Stream GetDataStream(ZipFile zipFile, string fileName)
        {
            foreach (ZipEntry entity in zipFile)
            {
                if (Path.GetFileName(entity.Name) == fileName)
                {
                    return zipFile.GetInputStream(entity);
                }
            }
            return null;
        }//GetDataStream
        public string PackageName
        { get { return Xml.NSDictionary.TryGetString(dataDic, "CFBundleIdentifier"); } }
        public string AppName
        { get { return Xml.NSDictionary.TryGetString(dataDic, "CFBundleDisplayName"); } }
        public byte[] DefaultAppIcon
        { get { return artwork; } }
        public string VersionName
        { get { return Xml.NSDictionary.TryGetString(dataDic, "CFBundleVersion"); } }
        /// <summary>
        /// Holds the stream length captured at construction, so it is available without calling
        /// Decode.
        /// </summary>
        public long PackageSize
        { get { return packageSize; } }
    }//class IpaDecoder
}//namespace ZALRELIN.Device.IOS
