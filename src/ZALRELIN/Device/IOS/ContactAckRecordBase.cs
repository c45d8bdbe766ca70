/*
 * Base for multi-value contact entries that belong to an owning contact. It tracks the owner id, a
 * type id and a label, and converts the label between device strings and numeric
 * ContactPropertyLabel codes kept in name. Key parsing sets typeId, the owner and id, and then the
 * node can override the owner. FromNode and ToDictionary mirror each other, so a known label
 * travels as a code and a custom one as text.
 */
using System;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
	public class ContactAckRecordBase : ContactRecordBase
	{
		public string ownerid;
		public int typeId;

		public string name;
		public string labelType;
		public string labelName;

		public ContactAckRecordBase()
		{
		}
		public ContactAckRecordBase(ContactRecordType recordType, string ownerid)
			: base(recordType)
		{
			this.ownerid = ownerid;
		}

		protected override void RefreshKeyString(string keyStr)
		{
			//setting id
			int ownerId;
			// Out parameters are written even when parsing fails, so typeId and id change either
			// way; ownerid is updated only on success, otherwise only a debug line is logged.
			if (!ContactProtocols.AnalysisAckRecordKey(keyStr, out this.typeId, out ownerId, out this.id))
			{
				Loger.WriteLine("AckRecord AnalysisAckRecordKey Error,keyStr:" + keyStr, LogerLevel.Debug);
			}
			else
			{
				this.ownerid = ownerId.ToString();
			}
		}

		public override void FromNode(string keyStr, NSDictionary node)
		{
			base.FromNode(keyStr, node);
			// Runs after base.FromNode has parsed the key, so a "contact" array in the node
			// overrides the owner taken from the key; its first element is used as the owner id.
			if (node.ContainsKey("contact"))
			{
				var contactNode = (NSArray)node["contact"];
				if (contactNode != null)
				{
					if (contactNode.Count > 0)
					{
						this.ownerid = (string)contactNode[0];
					}
				}
			}

			labelType = NSDictionary.TryGetString(node, "type");
			labelName = NSDictionary.TryGetString(node, "label");

			//这些部分负责把已知的label数据<key>转换为WindowsMobile字段代码（<Name>）
			if (!string.IsNullOrEmpty(labelType))
			{
				//如果从iPhone获取的是Key
				try
				{
					// Outcomes: a known type gives name its code; an unknown type with a known
					// label clears the label and gives name the label's code; an unknown type with
					// a custom label copies the label text into name; an unknown type and no label
					// gives the code of NONE. Any exception falls back to the label text.
					ContactPropertyLabel labelValue = ContactPropertyLabelList.GetLabelType(labelType);
					//如果该Key换算成listIndex，仍然是0，表示该Key是自定义的
					if (labelValue == ContactPropertyLabel.NONE)
					{
						//如果label属性有值，并且转换后为非0值，说明原label值填充的是list字段<Type>,将list转换回去
						if (!string.IsNullOrEmpty(this.labelName))
						{
							labelValue = ContactPropertyLabelList.GetLabelType(this.labelName);
							if (labelValue != ContactPropertyLabel.NONE)
							{
								this.labelName = string.Empty;
								name = ((int)labelValue).ToString();
							}
							//如果为0值，说明label字段中是自定义Key，直接使用
							else
							{
								name = this.labelName;
							}
						}
						else
						{
							name = ((int)labelValue).ToString();
						}
					}
					else
					{
						name = ((int)labelValue).ToString();
					}
				}
				catch
				{
					name = this.labelName;
				}
			}
		}

		protected override NSDictionary ToDictionary()
		{
			var dict = base.ToDictionary();

			NSArray contactArr = new NSArray();
			// The owner is always sent as a one-element "contact" array, the shape FromNode reads
			// back.
			contactArr.Add(ownerid);
			NSDictionary.TrySetValue(dict, "contact", contactArr);
			//下面根据对应关系，将IOS设备上的字段代码转换为字符串，以便处理
			try
			{
				// A null or non-numeric name makes int.Parse throw, so custom text labels go to
				// the catch branch.
				ContactPropertyLabel labelValue = (ContactPropertyLabel)int.Parse(this.name);
				switch (labelValue)
				{
					//如果WindowsMobile值为Child，Spouse，则使用自定义Type字段，str不能识别
					case ContactPropertyLabel.SPOUSE:
					// These two codes are written as label text with type OTHER instead of as a
					// type string.
					case ContactPropertyLabel.CHILD:
						NSDictionary.TrySetNotNullString(dict, "label", ContactPropertyLabelList.GetLabelType(labelValue));
						NSDictionary.TrySetNotNullString(dict, "type", ContactPropertyLabelList.GetLabelType(ContactPropertyLabel.OTHER));
						break;
					default:
						NSDictionary.TrySetNotNullString(dict, "type", ContactPropertyLabelList.GetLabelType(labelValue));
						break;
				}
			}
			//如果非int类型（用户自定义label）则为str类型，str类型统一放在label字段
			catch
			{
				NSDictionary.TrySetNotNullString(dict, "type", ContactPropertyLabelList.GetLabelType(ContactPropertyLabel.OTHER));
				NSDictionary.TrySetNotNullString(dict, "label", name);
			}

			return dict;
		}

	}
}
