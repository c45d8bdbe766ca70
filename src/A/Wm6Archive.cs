/*
 * Reads an application archive from a file path or from an already open stream. ReadFromzip scans
 * the entries by file name, parses one of them into a TQK value set and copies another into a byte
 * array, and the bundle properties then read keys from that set. The class owns the stream in both
 * cases and disposes it in Dispose or the finalizer.
 */
using System;
using System.IO;

namespace A
{
    public class Wm6Archive : IDisposable
    {
        private const string STR_Info_pList = "Info.plist";
        private const string STR_iTunesArtwork = "iTunesArtwork";
        private Stream _stream;
        private long _fileSize;
        private TQK bb_info;
        private byte[] m_big_cover_blob;

        /// <summary>
        /// 初始化分析iOS应用程序数据文件的类
        /// </summary>
        public Wm6Archive(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new ArgumentNullException(VZF.I(173187));

            // The file is opened read-only, and _fileSize is captured once here and never
            // refreshed.
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            _fileSize = _stream.Length;
        }

        /// <summary>
        /// 初始化分析iOS应用程序数据文件的类
        /// </summary>
        public Wm6Archive(Stream stream)
        {
            if (stream == null || !stream.CanRead)
                throw new ArgumentNullException(VZF.I(173204));

            _stream = stream;
            // Reading Length needs a seekable stream; on a non-seekable one it throws
            // NotSupportedException out of the constructor.
            _fileSize = _stream.Length;
        }

        ~Wm6Archive()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_stream != null)
            {
                _stream.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool ReadFromzip()
        {
            using (LNN archive = new LNN(_stream))
            {
                using (Stream item = ReadEntry(archive, VZF.I(801)))
                {
                    if (item != null)
                        bb_info = TQK.I(item);
                }
                using (Stream stream = ReadEntry(archive, VZF.I(822)))
                {
                    using (MemoryStream coverStream = new MemoryStream())
                    {
                        KSK.I(stream, coverStream);
                        // When the buffer is exactly full, GetBuffer hands it over without a copy;
                        // otherwise ToArray copies just the written bytes, since GetBuffer would
                        // also include the unused capacity.
                        if (coverStream.Capacity == coverStream.Length)
                        {
                            m_big_cover_blob = coverStream.GetBuffer();
                        }
                        else
                        {
                            m_big_cover_blob = coverStream.ToArray();
                        }
                    }
                }
            }

            // Success is a reference comparison of bb_info against KDG.I.
            return (object)bb_info != (object)KDG.I;
        }

        private Stream ReadEntry(LNN archive, string name)
        {
            // Only the file-name part of each entry path is compared, so the first match in any
            // folder is returned, or null if there is none.
            foreach (KMN entry in archive)
            {
                string text = Path.GetFileName(entry.I);
                if (text == name)
                {
                    return archive.AB(entry);
                }
            }
            return null;
        }

        public string BundleName { get { return TQK.I(bb_info, VZF.I(600)); } }

        public string BundleSigner { get { return TQK.I(bb_info, VZF.I(637)); } }

        /// <summary>
        /// application cover
        /// </summary>
        public byte[] CoverBlob { get { return m_big_cover_blob; } }

        public string BundleId { get { return TQK.I(bb_info, VZF.I(729)); } }

        /// <summary>
        /// Always 0.
        /// </summary>
        public long BundleSize { get { return 0L; } }
    }
}
