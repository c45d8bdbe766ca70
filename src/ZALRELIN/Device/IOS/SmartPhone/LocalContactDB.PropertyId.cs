/*
 * Identifies a contact property by its owning contact id, kind and per-kind identifier. Equals
 * accepts any IPropertyId and compares those three values. GetHashCode hashes the same three
 * through LocalContactDB.CalcPropertyIdHashCode, so ids built by other implementations match
 * cached ones and work as dictionary keys.
 */
namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
		public class PropertyId : DataRecord,IPropertyId
		{

            #region 构造函数

            /// <summary>
            /// Copies contact id, kind and identifier from any IPropertyId, so a caller's id can
            /// look up a cached property.
            /// </summary>
            public PropertyId(IPropertyId id) : this(id.ContactId, string.Empty, id.Kind, id.Identifier){ }

			public PropertyId(int contactId,string contactKey, PropertyKind kind, int identifier)
			{
                this.m_ContactId = contactId;
                this.m_Kind = kind;
			    this.m_Identifier = identifier;
			}

			#endregion


			#region IPropertyId 成员
			int m_ContactId;

			public int ContactId
			{
				get { return m_ContactId; }
			}

            string m_ContactKey = string.Empty;

			public string ContactKey
			{
                get { return m_ContactKey; } 
			}

            PropertyKind m_Kind;
			public PropertyKind Kind
			{
				get { return m_Kind; }
			}

            int m_Identifier;
			public int Identifier
			{
                get { return m_Identifier; } 
			}
            public override bool Equals(object obj)
            {
                // A non-IPropertyId argument returns false.
                IPropertyId other = obj as IPropertyId;
                if (other == null)
                    return false;

                return (other.ContactId == m_ContactId &&
                        other.Kind == m_Kind &&
                        other.Identifier == m_Identifier);
            }

            public override int GetHashCode()
            {
                return LocalContactDB.CalcPropertyIdHashCode(this);
            }
            #endregion
        }
    }
}
