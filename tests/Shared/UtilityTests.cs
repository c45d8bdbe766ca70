using System;
using System.IO;
using Xunit;

namespace ZALRELIN.Device.IOS.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void UnixPathJoinsAndSplitsDevicePathsOnSlash()
        {
            Assert.Equal("/var/mobile/Library/SMS/Parts/a.jpg", UnixPath.Combine("/var/mobile/Library/SMS/Parts/", "/a.jpg"));
            Assert.Equal("Media/DCIM/x.JPG", UnixPath.Combine("Media", null, "", "DCIM", "x.JPG"));
            Assert.Equal("a/b", UnixPath.GetDirectoryName("a/b/c.txt"));
            Assert.Equal("/", UnixPath.GetDirectoryName("/a"));
            Assert.Null(UnixPath.GetDirectoryName("/"));
            Assert.Equal(string.Empty, UnixPath.GetDirectoryName("Library"));
            Assert.Equal("C:x.txt", UnixPath.GetFileNameExceptVolumeSeparatorChar("d\\e/C:x.txt"));
        }

        [Fact]
        public void UnixPathExtensionsWorkOnTheLastPartOnly()
        {
            Assert.Equal("jpg", UnixPath.GetExtensionWithoutDot("DCIM/100APPLE/IMG_1.jpg"));
            Assert.Equal(string.Empty, UnixPath.GetExtension("a.b/name"));
            Assert.Equal("a.b/name.m4r", UnixPath.ChangeExtension("a.b/name", ".m4r"));
            Assert.Equal("x/IMG.JPG", UnixPath.ChangeExtension("x/IMG.HEIC", "JPG"));
            Assert.Equal("voice.amr", UnixPath.CombineExtension("voice", "amr"));
            Assert.Equal("IMG.1", UnixPath.GetFileNameWithoutExtension("x.y/IMG.1.HEIC"));
        }

        [Fact]
        public void PathUtilsKeepsLaterPartsBelowTheFirstAndCleansNames()
        {
            Assert.Equal(Path.Combine("base", "udid", "Manifest.db"), PathUtils.Combine("base", null, "/udid", "Manifest.db"));
            Assert.Equal("a_b_c", PathUtils.ReplaceFileNameInvalidChars("a/b:c", '_'));
            Assert.Equal("dir/a b", PathUtils.ReplacePathInvalidChars("dir/a?b", ' '));
        }

        [Fact]
        public void AppleEpochTimesRoundTrip()
        {
            DateTime utc = new DateTime(2020, 5, 17, 8, 30, 15, DateTimeKind.Utc);
            double seconds = DateTimeUtils.ToEpoch2001(utc);
            Assert.Equal(611397015d, seconds);
            Assert.Equal(utc, DateTimeUtils.DateTimeFrom2001(seconds, DateTimeKind.Utc));
            Assert.Equal(utc.ToLocalTime(), DateTimeUtils.DateTimeFrom2001((long)seconds * 1000000000L));
            Assert.Equal(seconds + 978307200d, DateTimeUtils.ToEpoch1970(utc));
            Assert.Equal(utc.ToLocalTime(), DateTimeUtils.SmartToDateTime(seconds + 978307200d));
            Assert.Equal(DateTime.MinValue, DateTimeUtils.DateTimeFrom2001(0L));
            Assert.Equal(0d, DateTimeUtils.ToEpoch2001(DateTime.MinValue));
        }

        [Fact]
        public void PhoneNumbersMatchAcrossWritings()
        {
            Assert.True(PhoneNumberUtils.compare("+86 138-0013-8000", "13800138000", true));
            Assert.True(PhoneNumberUtils.compare("0086 13800138000", "+8613800138000", true));
            Assert.True(PhoneNumberUtils.compare("+44 20 7946 0958", "020 7946 0958", true));
            Assert.False(PhoneNumberUtils.compare("+8613800138000", "5513800138000", true));
            Assert.True(PhoneNumberUtils.compare("5513800138000", "13800138000", false));
            Assert.True(PhoneNumberUtils.compare("Me@Mail.com", "me@mail.com", true));
            Assert.Equal("+8613800138000", TelephoneUtils.GetCountryCodeByRegion("CN", "138 0013 8000", true));
            Assert.Equal("+442079460958", TelephoneUtils.GetCountryCodeByRegion("CN", "0044 20 7946 0958", true));
            Assert.Equal("10086", TelephoneUtils.GetCountryCodeByRegion("CN", "10086", true));
        }
    }
}
