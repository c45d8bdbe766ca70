/*
 * Base for every contact property record: it owns the PropertyId, label, type and primary flag,
 * and maps them to and from the device node. The key yields the id through
 * ContactProtocols.ParsePropertyKey, and parsing normalises type and label against
 * ContactPropertyLabelList. Writing adds the owner's contact link and the label and type pair
 * before subclasses add their own keys. Sub-property reads, edits and deletes go through virtual
 * hooks that subclasses override, and a new property's entity name is chosen from its kind.
 */
using System;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public class Property : AbstractEntity, IProperty
        {
            PropertyId m_Id ;
            string label;
            string type;
            int isPrimary = 0;

            /// <summary>
            /// A new property gets a GUID key and the entity name for its kind. A kind without an
            /// entity name throws NotSupportedException here.
            /// </summary>
            public Property(PropertyId id) : base(GeneralKey(), ParseRecordEntityName(id.Kind))
            {
                this.m_Id = id;
            }

            public Property(string key, NSDictionary node)
                : base(key, node)
            {
             }


            #region IProperty 成员

            IPropertyId IProperty.Id
            {
                get { return m_Id; }
            }

            public PropertyId Id
            {
                get { return m_Id; }
            }

            public string Label
            {
                get { return label; }
                set { label = value; }
            }
            
            public int Primary
            {
                get { return isPrimary; }
                set { isPrimary = value; }
            }


            public SubProperty GetSubProperty(SubPropertyKind kind)
            {
               return OnGetSubProperty(kind);
            }

            public bool EditSubProperty(SubPropertyKind kind, string value)
            {
                return OnEditSubProperty(kind, value);
            }

            public bool DeleteSubProperty(SubPropertyKind kind)
            {
                return OnDeleteSubProperty(kind);
            }
            #endregion

            protected override void OnParseKey(string keyStr)
            {
                int typeId, ownerId, id;
                if (ContactProtocols.ParsePropertyKey(keyStr, out typeId, out ownerId, out id))
                {
                    // E.g. key "3/15/2" gives contact id 15, contact key "15", kind PhoneNumber
                    // and identifier 2.
                    this.m_Id = new PropertyId(ownerId, ownerId.ToString(), ContactProtocols.ParsePropertyKind(typeId), id);
                }
                else
                {
                    // On a malformed key only a debug line is logged, and m_Id keeps its previous
                    // value, which is null for a property built from device data.
                    Loger.WriteLine("AckRecord AnalysisAckRecordKey Error,keyStr:" + keyStr, LogerLevel.Debug);
                }
            }

            protected override void OnParseNode(NSDictionary node)
            {
                type = node.TryGetString("type");
                label = node.TryGetString("label");
                // Normalises through ContactPropertyLabelList. A recognised type becomes its
                // PhoneLabelType number as a string and also fills an empty label. An unrecognised
                // type takes the label's text as its type; if the label is itself recognised, the
                // label is cleared instead, and with no label the type becomes the default type's
                // number. If a lookup throws, the label is used as the type.
                if (!string.IsNullOrEmpty(type))
                {
                    try
                    {
                        PhoneLabelType cate = ContactPropertyLabelList.GetLabelType(type);
                        if (cate == PhoneLabelType.default_type)
                        {


                            if (!string.IsNullOrEmpty(label))
                            {
                                cate = ContactPropertyLabelList.GetLabelType(label);
                                if (cate != PhoneLabelType.default_type)
                                {
                                    label = string.Empty;
                                }
                                else
                                {
                                    type = label;
                                }
                            }
                            else
                            {
                                type = ((int)cate).ToString();
                            }
                        }
                        else
                        {
                            type = ((int)cate).ToString();
                            if (string.IsNullOrEmpty(label))
                            {
                                label = type;
                            }
                        }

                    }
                    catch
                    {
                        type = label;
                    }

                }
            }

            protected override NSDictionary OnGetNode()
            {
                NSDictionary node = base.OnGetNode();
                NSArray array = new NSArray();
                // The contact link is a one-element array holding the owner's ContactKey.
                array.Add(m_Id.ContactKey);
                node.TrySetValue("contact", array);

                try
                {
                    // A label holding a PhoneLabelType number is sent by name: work and other go
                    // as the label with the special type, and any other number as the type alone.
                    // A null or non-numeric label throws inside the try and is sent unchanged as
                    // the label with the special type.
                    PhoneLabelType tempType = (PhoneLabelType)int.Parse(label.ToString());
                    if (tempType == PhoneLabelType.work || tempType == PhoneLabelType.other)
                    {
                        node.TrySetNotNullString("label", ContactPropertyLabelList.GetLabelType(tempType));
                        node.TrySetNotNullString("type", ContactPropertyLabelList.GetLabelType(PhoneLabelType.special));
                    }
                    else
                    {
                        node.TrySetNotNullString("type", ContactPropertyLabelList.GetLabelType(tempType));
                    }
                }
                catch
                {
                    node.TrySetNotNullString("type", ContactPropertyLabelList.GetLabelType(PhoneLabelType.special));
                    node.TrySetNotNullString("label", label);
                }
                
                return node;
            }

            /// <summary>
            /// The base has no sub-properties: reads give null and edits give false. NormalProperty
            /// and DateProperty rely on this.
            /// </summary>
            protected virtual SubProperty OnGetSubProperty(SubPropertyKind kind)
            {
                return null;
            }

            protected virtual bool OnEditSubProperty(SubPropertyKind kind, string value)
            {
                return false;
            }

            protected virtual bool OnDeleteSubProperty(SubPropertyKind kind)
            {
                // Deleting is an edit to string.Empty, so it succeeds only for kinds the subclass
                // can edit.
                return this.OnEditSubProperty(kind, string.Empty);
            }

            public override object Clone()
            {
                // The clone gets its own PropertyId, so the two properties share no id object.
                LocalContactDB.Property clone = (LocalContactDB.Property)base.Clone();
                clone.m_Id = (PropertyId)this.m_Id.Clone();
                return clone;
            }

            /// <summary>
            /// Unknown, RingTone, Social and any unlisted kind throw NotSupportedException, so new
            /// properties are limited to the seven listed kinds.
            /// </summary>
            static string ParseRecordEntityName(PropertyKind  kind)
            {
                string retValue = string.Empty;
                switch (kind)
                {
                    case PropertyKind.Date:
                        retValue = ContactProtocols.DateEntityName;
                        break;
                    case PropertyKind.EmailAddress:
                        retValue = ContactProtocols.EmailEntityName;
                        break;
                    case PropertyKind.IM:
                        retValue = ContactProtocols.IMEntityName;
                        break;
                    case PropertyKind.PhoneNumber:
                        retValue = ContactProtocols.PhoneNumberEntityName;
                        break;
                    case PropertyKind.RelatedName:
                        retValue = ContactProtocols.RelatedNameEntityName;
                        break;
                    case PropertyKind.StreetAddress:
                        retValue = ContactProtocols.AddressEntityName;
                        break;
                    case PropertyKind.Url:
                        retValue = ContactProtocols.URLEntityName;
                        break;
                    case PropertyKind.Unknown:
                    case PropertyKind.RingTone:
                    case PropertyKind.Social:
                    default:
                        throw new NotSupportedException();
                }

                return retValue;
            }

			#region Nested class SubProperty
			
			/// <summary>
			/// A detached snapshot of one field: property id, kind and value. Setting Value changes
			/// only this object until it is passed to LocalContactDB.EditSubProperty.
			/// </summary>
			public class SubProperty : DataRecord, ISubProperty
            {
                   PropertyId propertyId;
                   SubPropertyKind kind;
                   string value;

                   public SubProperty(PropertyId propertyId, SubPropertyKind kind)
                   {
                       this.propertyId = propertyId;
                       this.kind = kind;
                   }

                #region ISubProperty 成员

                public IPropertyId PropertyId
			{
				get { return propertyId; }
			}
			
			public SubPropertyKind Kind
			{
				get { return kind; }
			}
			
			public string Value
			{
				get { return value; }
				set { this.value = value; }
			}
			#endregion
			
			public override object Clone()
			{
				Property.SubProperty clone = (Property.SubProperty)base.Clone();
				clone.propertyId = (PropertyId)propertyId.Clone();
				return clone;
		}

        }
			
			#endregion
    }
}
}
