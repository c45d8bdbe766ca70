/*
 * A media item that stores the category it belongs to; its device is the owning category's JVF,
 * cast back from the base class.
 */
using ZALRELIN.Device.IOS;


namespace A
{
	internal class LVF : APF, BDI, MXH, LXH, JXH, IXH, GXH, FXH, HXH, FWH, GHK, KXH, OXH, VBI, NXH
	{
		private KVF category;

		public LVF(KVF category, MediaRecord record) : base(category.IGB, record)
		{
			this.category = category;
		}

		public LVF(KVF category, string title, ZALRELIN.Device.MediaCategoryType mediaCategory) : base(category.IGB, title, mediaCategory)
		{
			this.category = category;
		}

		public JVF IGB
		{
			get { return (JVF)base.IGB; }
		}
	}

}
