// Stand-in for the Windows Image Acquisition (WIA) API, which exists only on Windows: it declares
// the members the camera-roll delete of devices below iOS 8 calls, so that code compiles here.
namespace System.Windows.WIA
{
    /// <summary>
    /// A WIA item with its properties. Reading a property needs the WIA service, so it fails
    /// with PlatformNotSupportedException here.
    /// </summary>
    public class WiaItem
    {
        private readonly IWiaItem innerItem;

        public WiaItem(IWiaItem innerItem)
        {
            this.innerItem = innerItem;
        }

        public IWiaItem InnerItem
        {
            get { return innerItem; }
        }

        /// <summary>
        /// The size in bytes of the item's data (its WIA_IPA_ITEM_SIZE property).
        /// </summary>
        public long ItemSize
        {
            get { throw new PlatformNotSupportedException("WIA item properties need the Windows Image Acquisition service."); }
        }
    }
}
