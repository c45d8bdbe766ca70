/*
 * Immutable description of one contact property label: a numeric id, the raw label name used for
 * lookups, a display name, and a flag-valued type and kind. Name and ToString both return the
 * display name, not LabelName.
 */
namespace ZALRELIN.Device.IOS
{
	internal class ContactPropertyLabel : IContactPropertyLabel
	{
		private int id;
		private string dispName;
		private string labelName;
		private PropertyLabelType labelType;
		private PropertyLabelKind kind;

		public ContactPropertyLabel(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind)
		{
			this.id = id;
			this.labelName = labelName;
			this.dispName = dispName;
			this.labelType = labelType;
			this.kind = kind;
		}

		public override string ToString()
		{
			return dispName;
		}

		#region Member function
		public int Id
		{
			get { return id; }
		}
		public string Name
		{
			get { return dispName; }
		}
		public string LabelName
		{
			get { return labelName; }
		}
		public PropertyLabelType LabelType
		{
			get { return labelType; }
		}
		public PropertyLabelKind Kind
		{
			get { return kind; }
		}
		#endregion
	}
}
