/*
 * Holds one bookmark or folder as an XML-serialized sync record. The parent is exposed as a single
 * id over a one-element array, and Id is taken from the key's hash code.
 */
using System.Xml.Serialization;
using System.Reflection;
using ZALRELIN.Device.IOS.Contacts;

namespace ZALRELIN.Device.IOS
{
	[Obfuscation]
	internal class BookmarkEntityRecord : EntityRecord
	{
		[Obfuscation]
		[XmlElement("name")]
		public string name;

		[Obfuscation]
		[XmlElement("parent")]
		public string[] parent;
		/// <summary>
		/// The getter returns the first parent or null; the setter stores a one-element array, or
		/// null for a null or empty id.
		/// </summary>
		[XmlIgnore]
		[Obfuscation]
		public string parentuid
		{
			get { return parent != null && parent.Length > 0 ? parent[0] : null; }
			set
			{
				if(!string.IsNullOrEmpty(value)){
					parent = new string[1]{value};
				}else{
					parent = null;
				}
			}
		}
		[Obfuscation]
		[XmlElement("position")]
		public int position;


		[Obfuscation]
		[XmlElement("url")]
		public string url;


		public override void ParseKey(string key)
		{
			if (key != null)
			{
				this.Id = key.GetHashCode();
			}
		}

		public override string FormatKey()
		{
			return this.key;
		}
	}
}
