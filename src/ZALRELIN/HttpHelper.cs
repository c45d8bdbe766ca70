using System;
using System.IO;
using System.Net;
using System.Text;

namespace ZALRELIN
{
    /// <summary>
    /// Plain HTTP GET requests: a text answer, or a file download. A failed request (no network,
    /// an HTTP error, an unwritable file) is not thrown: Get gives an empty string, the download
    /// false, and leaves no partial file behind.
    /// </summary>
    public class HttpHelper
    {
        private static readonly HttpHelper instance = new HttpHelper();

        /// <summary>Time a request may take, in milliseconds.</summary>
        private const int TimeoutMilliseconds = 30000;

        public static HttpHelper Instance
        {
            get { return instance; }
        }

        /// <summary>The body of the answer to a GET of <paramref name="url"/> (UTF-8), or an empty string when it fails.</summary>
        public string Get(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = TimeoutMilliseconds;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is UriFormatException || ex is NotSupportedException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Downloads <paramref name="url"/> to <paramref name="localPath"/> (its folder is created),
        /// replacing the file only once the whole answer has arrived. False when it fails.
        /// </summary>
        public static bool HttpDownloadFile(string url, string localPath)
        {
            string tempPath = localPath + ".download";
            try
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(localPath));
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = TimeoutMilliseconds;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream file = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
                {
                    StreamHelper.CopyTo(stream, file);
                }
                if (File.Exists(localPath))
                    File.Delete(localPath);
                File.Move(tempPath, localPath);
                return true;
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is UnauthorizedAccessException || ex is UriFormatException || ex is NotSupportedException)
            {
                FileUtils.SafeDeleteFile(tempPath);
                return false;
            }
        }
    }
}
