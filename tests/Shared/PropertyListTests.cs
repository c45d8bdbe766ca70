using System;
using System.IO;
using System.Xml.Serialization;
using Xunit;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
	public class PropertyListTests
	{
		// plistlib.dumps(..., fmt=FMT_BINARY) of: name "Grüße 你好", count 42, big 5000000000, neg -7,
		// ratio 2.5, ok True, off False, when 2020-05-17 08:30:15 UTC, blob 00 01 FE FF,
		// items ["a", 1, {"deep": ["x"]}], empty {}.
		const string PythonBinary = "YnBsaXN0MDDbAQIDBAUGBwgJCgsMDQ4PEBESExQVHFRuYW1lVWNvdW50U2JpZ1NuZWdVcmF0aW9Sb2tTb2ZmVHdoZW5UYmxvYlVpdGVtc1VlbXB0eWgARwByAPwA3wBlACBPYFl9ECoTAAAAASoF8gAT//////////kjQAQAAAAAAAAJCDNBwjiWy4AAAEQAAf7/oxYXGFFhEAHRGRpUZGVlcKEbUXjQCB8kKi4yODs/RElPVWZocXqDhIWOk5eZm56jpacAAAAAAAABAQAAAAAAAAAdAAAAAAAAAAAAAAAAAAAAqA==";

		[Theory]
		[InlineData(NSPropertyListFormat.Xml)]
		[InlineData(NSPropertyListFormat.Binary)]
		public void RoundTripKeepsEveryValue(NSPropertyListFormat format)
		{
			var when = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);
			var inner = new NSDictionary { { "deep", new NSArray(new object[] { "x", 3.25, false }) } };
			var dict = new NSDictionary
			{
				{ "text", "Grüße 你好 <&>" }, { "int", 42 }, { "long", 5000000000L }, { "neg", -7 },
				{ "real", 0.1 }, { "yes", true }, { "when", when }, { "data", new byte[] { 0, 1, 254, 255 } },
				{ "list", new NSArray(new object[] { "a", inner, new NSArray() }) }, { "empty", new NSDictionary() }
			};
			for (int i = 0; i < 20; i++)
			{
				inner.Add("k" + i, i * 1000);
			}

			var stream = new MemoryStream();
			new NSPropertyList(dict).Save(stream, format, null, true, false);
			Assert.Equal(0, stream.Position);
			NSDictionary back = NSDictionary.FromStream(stream, format);

			Assert.Equal(dict.Keys, back.Keys);
			Assert.Equal("Grüße 你好 <&>", back["text"]);
			Assert.Equal(42, back["int"]);
			Assert.Equal(5000000000L, back["long"]);
			Assert.Equal(-7, back["neg"]);
			Assert.Equal(0.1, back["real"]);
			Assert.Equal(true, back["yes"]);
			Assert.Equal(when, ((DateTime)back["when"]).ToUniversalTime());
			Assert.Equal(new byte[] { 0, 1, 254, 255 }, back["data"]);
			Assert.Empty((NSDictionary)back["empty"]);
			NSArray list = (NSArray)back["list"];
			Assert.Equal(3, list.Count);
			Assert.Empty((NSArray)list[2]);
			NSDictionary deep = (NSDictionary)list[1];
			Assert.Equal(new object[] { "x", 3.25, false }, ((NSArray)deep["deep"]).ToArray());
			Assert.Equal(19000, deep["k19"]);
		}

		[Fact]
		public void ReadsBinaryWrittenByPython()
		{
			NSPropertyList plist = PListHelper.PropFromPlist(Convert.FromBase64String(PythonBinary));
			Assert.Equal(NSDataType.Dict, plist.ContectType);
			NSDictionary d = plist.ContentDict;

			Assert.Equal("Grüße 你好", d["name"]);
			Assert.Equal(42, d.TryGetValue("count", 0));
			Assert.Equal(5000000000L, d.TryGetValue("big", 0L));
			Assert.Equal(-7, d["neg"]);
			Assert.Equal(2.5, d["ratio"]);
			Assert.True(d.TryGetValue("ok", false));
			Assert.False(d.TryGetValue("off", true));
			Assert.Equal(new DateTime(2020, 5, 17, 8, 30, 15, DateTimeKind.Utc), ((DateTime)d["when"]).ToUniversalTime());
			Assert.Equal(new byte[] { 0, 1, 254, 255 }, d["blob"]);
			Assert.Equal("a", ((NSArray)d["items"])[0]);
			Assert.Equal("x", ((NSArray)((NSDictionary)((NSArray)d["items"])[2])["deep"])[0]);
			Assert.Empty((NSDictionary)d["empty"]);
		}

		[Fact]
		public void FormatIsCheckedWhenNamed()
		{
			var dict = new NSDictionary { { "a", 1 } };
			var stream = new MemoryStream();
			dict.Save(stream, NSPropertyListFormat.Xml);
			stream.Position = 0;
			Assert.Throws<FormatException>(() => NSDictionary.FromStream(stream, NSPropertyListFormat.Binary));
			Assert.Throws<FormatException>(() => NSPropertyList.FromData(new byte[] { 0x62, 0x70, 0x6C, 0x69, 0x73, 0x74, 0x30, 0x30, 1, 2 }));
		}

		[Fact]
		public void KeyedArchiveKeepsObjectReferences()
		{
			var archive = new NSDictionary
			{
				{ "$archiver", "NSKeyedArchiver" },
				{ "$objects", new NSArray(new object[] { "$null", new NSDictionary { { "$class", new NSDictionary { { "NS.size", 2 } } } }, "cls" }) },
				{ "$top", new NSDictionary { { "root", new NSDictionary { { "NS.size", 1 } } } } }
			};
			byte[] bytes = NSPropertyList.MakeNSKeyedArchiver(archive);

			// Read as a plain plist the references are UIDs (CF$UID), so they were not written as dictionaries.
			NSDictionary plain = NSPropertyList.FromData(bytes).ContentDict;
			Assert.Equal(1, ((NSDictionary)plain.TryGetValue("$top/root", (object)null))["CF$UID"]);

			NSDictionary again = NSPropertyList.GetNSArray(bytes).ContentDict;
			Assert.Equal(bytes, NSPropertyList.MakeNSKeyedArchiver(again));
		}

		class Record
		{
			[XmlElement("start date")]
			public DateTime Start;
			public string[] parent;
			public int count = 5;
			[XmlIgnore]
			public string skipped;
			public Record Child;
		}

		[Fact]
		public void SerializerMapsMembersByElementName()
		{
			var when = new DateTime(2022, 1, 2, 3, 4, 5, DateTimeKind.Local);
			var dict = new NSDictionary();
			new PListSerializer().Serialize(dict, new Record { Start = when, parent = new[] { "p" }, skipped = "no", Child = new Record { count = 9 } });
			Assert.False(dict.ContainsKey("skipped"));

			var back = (Record)new PListSerializer().Deserialize(NSDictionary.FromStream(new MemoryStream(PListHelper.ToPlist(dict))), typeof(Record));
			Assert.Equal(when, back.Start);
			Assert.Equal(new[] { "p" }, back.parent);
			Assert.Equal(9, back.Child.count);
			Assert.Null(back.skipped);
		}
	}
}
