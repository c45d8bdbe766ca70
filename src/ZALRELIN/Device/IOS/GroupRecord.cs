/*
 * Contact group record. Its id is random until AnalysisGroupRecordKey parses one from the key.
 * Name and the list of member ids map to the "name" and "members" entries in both directions.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
	public class GroupRecord : ContactRecordBase
	{
		public string name;

		public string note;

		public string accountname;

		public string accounttype;

		public List<string> menbers = new List<string>();

		private static readonly Random idRandom = new Random();

		public GroupRecord()
		{
			lock (idRandom)
			{
				id = idRandom.Next();
			}
		}


		protected override void RefreshKeyString(string keyStr)
		{
			// The out parameter overwrites id even when parsing fails, and then only a debug line
			// is logged.
			if (!ContactProtocols.AnalysisGroupRecordKey(keyStr, out this.id))
			{
				Loger.WriteLine("GroupRecord AnalysisGroupRecordKey Error,keyStr:" + keyStr, LogerLevel.Debug);
			}
		}

		public override void FromNode(string keyStr, NSDictionary node)
		{
			base.FromNode(keyStr, node);

			name = NSDictionary.TryGetString(node, "name");
			if (node.ContainsKey("members"))
			{
				var menbersArr = (NSArray)node["members"];
				// Cleared only when "members" is present, so an absent entry keeps earlier
				// members; each element is cast to string.
				this.menbers.Clear();
				foreach (Object menberId in menbersArr)
				{
					this.menbers.Add((string)menberId);
				}
			}
		}

		protected override NSDictionary ToDictionary()
		{
			var dict = base.ToDictionary();
			NSDictionary.TrySetNotNullString(dict, "name", name);
			// Rebuilt on every call, so the written array replaces any members array held in the
			// stored node.
			NSArray menbersArr = new NSArray();
			foreach (string menberId in this.menbers)
			{
				menbersArr.Add(menberId);
			}
			NSDictionary.TrySetValue(dict, "members", menbersArr);
			return dict;
		}
	}
}
