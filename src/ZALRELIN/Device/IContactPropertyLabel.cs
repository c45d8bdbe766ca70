using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A label a contact property can carry (home, work, mobile, a custom label...).
    /// </summary>
    public interface IContactPropertyLabel
    {
        int Id { get; }

        /// <summary>
        /// The label as the device stores it, e.g. "_$!&lt;Home&gt;!$_".
        /// </summary>
        string LabelName { get; }

        /// <summary>
        /// The label as it is shown.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The kinds of property the label applies to.
        /// </summary>
        PropertyLabelType LabelType { get; }

        /// <summary>
        /// Whether the label is one of the system's or the user's own.
        /// </summary>
        PropertyLabelKind Kind { get; }
    }
}
