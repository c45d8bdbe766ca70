/*
 * Reads an app package archive from a file path or a stream. Z opens the stream as a JAN archive
 * and finds the Info.plist and iTunesArtwork entries by their file name in any folder. It parses
 * the first into an ILJ and copies the second into a byte array. The string properties then look
 * up keys in that parsed plist, so Z must run before they are read. The object disposes the
 * stream, including one passed in by a caller.
 */
using System;
using System.IO;

namespace A
{
	public class DNF : IDisposable
	{
		private const string InfoPlistName = "Info.plist";
		private const string ArtworkName = "iTunesArtwork";
		public DNF(string ipaPath)
		{
            // A path that is null, empty or names no existing file throws ArgumentNullException.
            if (string.IsNullOrEmpty(ipaPath) || !File.Exists(ipaPath))
            {
                throw new ArgumentNullException("ipaPath");
            }
            // The file is opened read-only and its length is read once here.
            this.stream = new FileStream(ipaPath, FileMode.Open, FileAccess.Read);
            this.length = this.stream.Length;
        }
		public DNF(Stream ipaStream)
		{
            // A null stream or one that cannot be read is rejected at construction.
            if (ipaStream == null || !ipaStream.CanRead)
            {
                throw new ArgumentNullException("ipaStream");
            }
            this.stream = ipaStream;
            this.length = this.stream.Length;
        }
		~DNF()
		{
            this.Dispose(false);
        }
		/// <summary>
		/// The stream is disposed on both paths, including from the finalizer, and also when the
		/// caller supplied it.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
            if (this.stream != null)
            {
                this.stream.Dispose();
            }
        }
		public void Dispose()
		{
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
		public bool Z()
		{
            // The infoPlist and artwork fields keep their defaults until this runs; a second call
            // reads the same stream again.
            using (JAN archive = new JAN(this.stream))
            {
                using (Stream plistStream = FindEntry(archive, "Info.plist"))
                {
                    if (plistStream != null)
                        this.infoPlist = ILJ.I(plistStream);
                }
                using (Stream artworkStream = FindEntry(archive, "iTunesArtwork"))
                {
                    if (artworkStream != null)
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        FYJ.I(artworkStream, buffer);
                        // When the capacity equals the length, the internal array holds exactly
                        // the data and is used without copying. Otherwise ToArray copies only the
                        // written bytes; for example, 1000 bytes in a 1024-byte buffer become a
                        // 1000-byte array.
                        if (buffer.Capacity == buffer.Length)
                        {
                            this.artwork = buffer.GetBuffer();
                        }
                        else
                        {
                            this.artwork = buffer.ToArray();
                        }
                    }
                }
            }
            // The result depends only on the plist; a missing artwork entry does not change it.
            return this.infoPlist != BTF.I;
        }

        /// <summary>
        /// Matching uses only the part of each entry name after the last separator, so a nested
        /// Info.plist also matches. Returns the stream of the first match, or null when none
        /// matches.
        /// </summary>
        private Stream FindEntry(JAN archive, string entryName)
        {
            foreach (IZM entry in archive)
            {
                string name = Path.GetFileName(entry.I);
                if (SPF.I(name, entryName))
                {
                    return archive.AB(entry);
                }
            }
            return null;
        }

        public string ExecutableName
        {
            get
            {
                return ILJ.I(this.infoPlist, "CFBundleExecutable");
            }
        }
        public string AB
        {
            get
            {
                return ILJ.I(this.infoPlist, "CFBundleName");
            }
        }
        public byte[] Artwork
        {
            get
            {
                return this.artwork;
            }
        }
        public string BB
        {
            get
            {
                return ILJ.I(this.infoPlist, "DatabaseVersion");
            }
        }
        public long Size
        {
            get
            {
                return 0L;
            }
        }

        private Stream stream;
		private long length;
		private ILJ infoPlist;
		private byte[] artwork;
	}
}
