/*
 * Builds the fixed table of contact property labels and answers lookups over it, adding a
 * System-kind label on demand for custom label text. Every lookup scans the list in order and
 * returns the first hit, so constructor order decides which entry wins when an id or name appears
 * under several types. Name lookups match the type and kind flags by overlap and compare names
 * ignoring case, while id lookups need the exact type value. Labels added later by CheckAdd carry
 * id 0, type All and kind System, and they stay in the list for all later lookups.
 */
using System.Collections.Generic;
using WUL.Localization;
using ZALRELIN.Device.IOS.Contacts;

namespace ZALRELIN.Device.IOS
{
	internal class ContactPropertyLabelList : List<IContactPropertyLabel>, IContactPropertyLabelList
	{
		/// <summary>
		/// Each display name comes from ML.GetText. Entries given no kind become User labels, and
		/// only the ones marked System are visible to name lookups that ask for System kind. The
		/// same id recurs across types, for example 1 is Home for phone, address, URL, email and
		/// instant messages, so an id alone does not pick out one label.
		/// </summary>
		public ContactPropertyLabelList()
		{
			// Phone labels
			Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.Phone);
			Add(3, "Mobile", ML.GetText("INF_Mobile", "Mobile"), PropertyLabelType.Phone);
			Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Phone);
			Add(6, "Work Fax", ML.GetText("INF_WorkFax", "Work Fax"), PropertyLabelType.Phone);
			Add(5, "Home Fax", ML.GetText("INF_HomeFax", "Home Fax"), PropertyLabelType.Phone);
			Add(7, "Other Fax", ML.GetText("INF_OtherFax", "Other Fax"), PropertyLabelType.Phone);
			Add(8, "Pager", ML.GetText("INF_Pager", "Pager"), PropertyLabelType.Phone);
			Add(0, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Phone);
			Add(4, "Main", ML.GetText("INF_Main", "Main"), PropertyLabelType.Phone);
			Add(12, "iPhone", ML.GetText("INF_iPhone", "iPhone"), PropertyLabelType.Phone, PropertyLabelKind.System);
			Add(14, "Radio", ML.GetText("INF_Radio", "Radio"), PropertyLabelType.Phone, PropertyLabelKind.System);
			Add(13, "AssistantPhone", ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.Phone, PropertyLabelKind.System);

			// Address labels
			Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.Address);
			Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Address);
			Add(0, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Address);
			Add(13, "AssistantPhone", ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.Address, PropertyLabelKind.System);

			// URL labels
			Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.UrlAddress);
			Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.UrlAddress);
			Add(9, "Home Page", ML.GetText("INF_HomePage", "Home Page"), PropertyLabelType.UrlAddress);
			Add(0, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.UrlAddress);
			Add(13, "AssistantPhone", ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.UrlAddress, PropertyLabelKind.System);

			// Date labels
			Add(10, "Anniversary", ML.GetText("INF_Anniversary", "Anniversary"), PropertyLabelType.Date);
			Add(11, "Birthday", ML.GetText("INF_Birthday", "Birthday"), PropertyLabelType.Date);
			Add(0, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Date);
			Add(13, "AssistantPhone", ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.Date, PropertyLabelKind.System);

			// Email labels
			Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.Email);
			Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Email);
			Add(0, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Email);
			Add(13, "AssistantPhone", ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.Email, PropertyLabelKind.System);

			// Instant message labels
			Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.InstantMessages);
			Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.InstantMessages);
			Add(0, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.InstantMessages);
            // This entry uses the four-argument Add, so unlike the other id 13 entries its kind is
            // User.
            Add(13, "AssistantPhone", ML.GetText("INF_AssistantPhone", "AssistantPhone"), PropertyLabelType.InstantMessages);
			Add(25, "IM", ML.GetText("INF_IM", "IM"), PropertyLabelType.InstantMessages);
			Add(15, "AIM", ML.GetText("INF_AIM", "AIM"), PropertyLabelType.InstantMessages);
            Add(16, "MSN", ML.GetText("INF_MSN", "MSN Messenger"), PropertyLabelType.InstantMessages);
            Add(17, "Yahoo", ML.GetText("INF_Yahoo", "Yahoo Messenger"), PropertyLabelType.InstantMessages);
			Add(18, "ICQ", ML.GetText("INF_ICQ", "ICQ"), PropertyLabelType.InstantMessages);
            Add(19, "Jabber", ML.GetText("INF_Jabber", "Jabber"), PropertyLabelType.InstantMessages);
            Add(20, "QQ", ML.GetText("INF_QQ", "QQ"), PropertyLabelType.InstantMessages);
            Add(22, "Google Talk", ML.GetText("INF_GoogleTalk", "Google Talk"), PropertyLabelType.InstantMessages);
            Add(23, "Facebook Messenger", ML.GetText("INF_Facebook", "Facebook Messenger"), PropertyLabelType.InstantMessages);
            Add(21, "Skype", ML.GetText("INF_Skype", "Skype"), PropertyLabelType.InstantMessages);
            Add(24, "Gadu-Gadu", ML.GetText("INF_Gadu", "Gadu-Gadu"), PropertyLabelType.InstantMessages);

			// Instant message service labels
			Add(25, "IM", ML.GetText("INF_IM", "IM"), PropertyLabelType.InstantMessageService);
			Add(15, "AIM", ML.GetText("INF_AIM", "AIM"), PropertyLabelType.InstantMessageService);
			Add(16, "MSN", ML.GetText("INF_MSN", "MSN Messenger"), PropertyLabelType.InstantMessageService);
			Add(17, "Yahoo", ML.GetText("INF_Yahoo", "Yahoo Messenger"), PropertyLabelType.InstantMessageService);
			Add(18, "ICQ", ML.GetText("INF_ICQ", "ICQ"), PropertyLabelType.InstantMessageService);
			Add(19, "Jabber", ML.GetText("INF_Jabber", "Jabber"), PropertyLabelType.InstantMessageService);
			Add(20, "QQ", ML.GetText("INF_QQ", "QQ"), PropertyLabelType.InstantMessageService);
			Add(22, "Google Talk", ML.GetText("INF_GoogleTalk", "Google Talk"), PropertyLabelType.InstantMessageService);
			Add(23, "Facebook Messenger", ML.GetText("INF_Facebook", "Facebook Messenger"), PropertyLabelType.InstantMessageService);
			Add(21, "Skype", ML.GetText("INF_Skype", "Skype"), PropertyLabelType.InstantMessageService);
			Add(24, "Gadu-Gadu", ML.GetText("INF_Gadu", "Gadu-Gadu"), PropertyLabelType.InstantMessageService);

			Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Organization);

            Add(31, "Mother", ML.GetText("INF_Mother", "Mother"), PropertyLabelType.Relationship);
			Add(32, "Father", ML.GetText("INF_Father", "Father"), PropertyLabelType.Relationship);
            Add(33, "Parent", ML.GetText("INF_Parent", "Parent"), PropertyLabelType.Relationship);
            Add(36, "Child", ML.GetText("INF_Child", "Child"), PropertyLabelType.Relationship);
            Add(34, "Brother", ML.GetText("INF_Brother", "Brother"), PropertyLabelType.Relationship);
            Add(35, "Sister", ML.GetText("INF_Sister", "Sister"), PropertyLabelType.Relationship);
            Add(37, "Friend", ML.GetText("INF_Friend", "Friend"), PropertyLabelType.Relationship);
            Add(38, "Spouse", ML.GetText("INF_Spouse", "Spouse"), PropertyLabelType.Relationship);
            Add(39, "Partner", ML.GetText("INF_Partner", "Partner"), PropertyLabelType.Relationship);
            Add(40, "Assistant", ML.GetText("INF_Assistant", "Assistant"), PropertyLabelType.Relationship);
            Add(41, "Manager", ML.GetText("INF_Manager", "Manager"), PropertyLabelType.Relationship);

			// These entries are typed Relationship as well; id 23 is shared with the Facebook
			// Messenger entries under the instant message types.
			Add(26, "sinaweibo", ML.GetText("INF_SinaWeibo", "Sina Weibo"), PropertyLabelType.Relationship);
			Add(27, "Twitter", ML.GetText("INF_Twitter", "Twitter"), PropertyLabelType.Relationship);
			Add(23, "Facebook", ML.GetText("INF_Facebook", "Facebook"), PropertyLabelType.Relationship);
			Add(28, "Flickr", ML.GetText("INF_Flickr", "Flickr"), PropertyLabelType.Relationship);
			Add(29, "LinkedIn", ML.GetText("INF_LinkedIn", "LinkedIn"), PropertyLabelType.Relationship);
			Add(30, "MySpace", ML.GetText("INF_MySpace", "MySpace"), PropertyLabelType.Relationship);
		}

		/// <summary>
		/// Add ValueLabel to list, return added label.
		/// </summary>
		public ContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
		{
			// The label is appended at the end, so any lookup finds it only after every earlier
			// entry that matches the same id or name.
			ContactPropertyLabel label = new ContactPropertyLabel(id, labelName, dispName, labelType, kind);
			Add(label);
			return label;
		}

		/// <summary>
		/// Add ValueLabel to list, return IContactPropertyLabel.
		/// </summary>
		IContactPropertyLabel IContactPropertyLabelList.Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
		{
			// Explicit interface form that returns the same label as the public five-argument Add.
			return Add(id, labelName, dispName, labelType, kind);
		}

		/// <summary>
		/// Add ValueLabel to list.
		/// </summary>
		public ContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType)
		{
			// Shorthand that adds the label with PropertyLabelKind.User.
			return Add(id, labelName, dispName, labelType, PropertyLabelKind.User);
		}
		/// <summary>
		/// Returns the first label whose type and kind each share at least one flag with the
		/// arguments and whose LabelName equals name ignoring case, or null. For example,
		/// Find("iphone", PropertyLabelType.Phone, PropertyLabelKind.System) returns the id 12
		/// entry.
		/// </summary>
		public IContactPropertyLabel Find(string name, PropertyLabelType type, PropertyLabelKind kind)
		{
			foreach(IContactPropertyLabel label in this)
				if((label.LabelType & type) != PropertyLabelType.None &&
				   (label.Kind & kind) != PropertyLabelKind.None &&
				   string.Compare(name, label.LabelName, true) == 0)
					return label;

			return null;
		}

		/// <summary>
		/// Same as calling the two-argument CheckAdd with PropertyLabelType.All.
		/// </summary>
		public IContactPropertyLabel CheckAdd(string idName)
		{
			return CheckAdd(idName, PropertyLabelType.All);
		}

		/// <summary>
		/// Resolves non-numeric label text to a System label, creating that label the first time.
		/// Null, empty or numeric text returns null and adds nothing.
		/// </summary>
		public IContactPropertyLabel CheckAdd(string idName, PropertyLabelType labelType)
		{
			int id = 0;
			// When int.TryParse fails it leaves id at 0, and that is the id a new label gets
			// below. For "Custom", no System label matches, so Add(0, "Custom", "Custom", All,
			// System) runs; a later CheckAdd("custom") finds that entry by case-insensitive name
			// and adds no duplicate.
			if(string.IsNullOrEmpty(idName) == false && int.TryParse(idName, out id) == false)
			{
				// The search covers every type but only System-kind labels, so CheckAdd("Home")
				// does not match the built-in User Home entries and adds a System label with id 0.
				IContactPropertyLabel label = Find(idName, PropertyLabelType.All, PropertyLabelKind.System);
				if(label == null)
					label = Add(id, idName, idName, PropertyLabelType.All, PropertyLabelKind.System);
				return label;
			}

			return null;
		}

		/// <summary>
		/// Works like the string CheckAdd on record.label, but without the numeric check: text such
		/// as "5" also becomes a System label named "5" with id 0. A null or empty label returns
		/// null.
		/// </summary>
		public IContactPropertyLabel CheckAdd(Contacts.ContactRecord.NormalPropertyRecord record, PropertyLabelType labelType)
		{
			int id = 0;
			if(string.IsNullOrEmpty(record.label) == false)
			{
				IContactPropertyLabel label = Find(record.label, PropertyLabelType.All, PropertyLabelKind.System);
				if(label == null)
					label = Add(id, record.label, record.label, PropertyLabelType.All, PropertyLabelKind.System);
				return label;
			}

			return null;
		}

		/// <summary>
		/// Requires exact equality of LabelType, so a label stored with type All, as CheckAdd adds
		/// them, is not found when asked for a single type such as Phone.
		/// </summary>
		public IContactPropertyLabel Find(int id, PropertyLabelType type)
		{
			foreach(IContactPropertyLabel label in this)
				if(label.Id == id && label.LabelType == type)
					return label;

			return null;
		}

		/// <summary>
		/// Numeric text is looked up by id and exact type; any other text is looked up by name
		/// among System-kind labels of any type.
		/// </summary>
		public IContactPropertyLabel Find(string idName, PropertyLabelType type)
		{
			int id;
			if(int.TryParse(idName, out id))
				return Find(id, type);

			return Find(idName, PropertyLabelType.All, PropertyLabelKind.System);
		}

		/// <summary>
		/// Matches the same way as Find by id, but returns the display name, or an empty string
		/// when nothing matches.
		/// </summary>
		public string GetLabelName(int id, PropertyLabelType type)
		{
			foreach(IContactPropertyLabel label in this)
				if(label.Id == id && label.LabelType == type)
					return label.Name;

			return string.Empty;
		}

		/// <summary>
		/// Unlike Find by id, this matches by flag overlap, so passing a combination of types
		/// returns labels of each of them, in table order.
		/// </summary>
		public IContactPropertyLabel[] GetLabels(PropertyLabelType type)
		{
			List<IContactPropertyLabel> list = new List<IContactPropertyLabel>();

			foreach(IContactPropertyLabel label in this)
			{
				if((label.LabelType & type) != PropertyLabelType.None)
					list.Add(label);
			}

			return list.ToArray();
		}
	}
}
