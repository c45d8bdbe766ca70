using System;
using System.Globalization;

namespace Syromex.Multimedia.MetaTags
{
    /// <summary>
    /// The podcast and store fields of one tag of a media file: the feed of a podcast episode,
    /// when the item was released and when it was bought (iTunes atoms purl, ©day and purd of an
    /// MP4 file; frames WFED, TDRL (or TDRC) of an ID3v2 tag).
    /// </summary>
    public class MetaTag
    {
        private readonly string feedUrl;
        private readonly DateTime releaseDate;
        private readonly DateTime purchaseDate;

        public MetaTag(string feedUrl, DateTime releaseDate, DateTime purchaseDate)
        {
            this.feedUrl = feedUrl;
            this.releaseDate = releaseDate;
            this.purchaseDate = purchaseDate;
        }

        /// <summary>The fields of the tag; null for a tag of a kind that has none of them.</summary>
        internal static MetaTag FromTag(TagLib.Tag tag)
        {
            TagLib.Mpeg4.AppleTag apple = tag as TagLib.Mpeg4.AppleTag;
            if (apple != null)
            {
                return new MetaTag(First(apple.GetText("purl")), ParseDate(First(apple.GetText("\u00a9day"))), ParseDate(First(apple.GetText("purd"))));
            }
            TagLib.Id3v2.Tag id3 = tag as TagLib.Id3v2.Tag;
            if (id3 != null)
            {
                string released = FrameText(id3, "TDRL");
                if (string.IsNullOrEmpty(released))
                {
                    released = FrameText(id3, "TDRC");
                }
                return new MetaTag(FrameText(id3, "WFED"), ParseDate(released), DateTime.MinValue);
            }
            return null;
        }

        /// <summary>The podcast feed address; null when the tag has none.</summary>
        public string FeedUrl
        {
            get { return feedUrl; }
        }

        /// <summary>DateTime.MinValue when the tag has none.</summary>
        public DateTime ReleaseDate
        {
            get { return releaseDate; }
        }

        /// <summary>DateTime.MinValue when the tag has none.</summary>
        public DateTime PurchaseDate
        {
            get { return purchaseDate; }
        }

        private static string First(string[] values)
        {
            return values != null && values.Length > 0 ? values[0] : null;
        }

        private static string FrameText(TagLib.Id3v2.Tag tag, string id)
        {
            foreach (TagLib.Id3v2.Frame frame in tag.GetFrames(TagLib.ByteVector.FromString(id, TagLib.StringType.Latin1)))
            {
                string text = frame.ToString();
                if (!string.IsNullOrEmpty(text))
                {
                    return text;
                }
            }
            return null;
        }

        /// <summary>
        /// A date as tags write it: a full ISO 8601 time ("2014-05-06T07:00:00Z"), a date, or a
        /// bare year (taken as its first of January). DateTime.MinValue when it is none of these.
        /// </summary>
        internal static DateTime ParseDate(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return DateTime.MinValue;
            }
            text = text.Trim();
            DateTime date;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
            {
                return date.ToLocalTime();
            }
            int year;
            if (text.Length == 4 && int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out year) && year > 0)
            {
                return new DateTime(year, 1, 1);
            }
            return DateTime.MinValue;
        }
    }
}
