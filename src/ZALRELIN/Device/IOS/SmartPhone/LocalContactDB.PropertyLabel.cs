/*
 * Implements the label interface with every property throwing NotSupportedException. ContactDao's
 * label queries return an empty array and null rather than instances.
 */
using System;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public class PropertyLabel : DataRecord, IPropertyLabel
        {
            public PropertyLabel()
            {

            }

            #region IPropertyLabel 成员

            public string LabelName
            {
                get { throw new NotSupportedException(); }
            }

            public string Name
            {
                get { throw new NotSupportedException(); }
            }

            public PropertyLabelType LabelType
            {
                get { throw new NotSupportedException(); }
            }

            public PropertyLabelKind Kind
            {
                get { throw new NotSupportedException(); }
            }

            #endregion
        }
    }
}
