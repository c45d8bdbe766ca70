/*
 * Keeps a device's MIV media items in a RIV list tied to one IIV. Items are found by linear scan,
 * by NL for ids or by TL for file names, and the first match or null is returned. Z creates an MIV
 * for a file name on the same device, Audio by default, and adds it. MIV passes its constructor
 * arguments on to NVV and casts the base JU through AEV.I.
 */
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace A
{
    #region Media
    internal class RIV : ZALRELIN.Device.DataItemList<MIV, OAP>, VAP, System.Collections.ICollection, System.Collections.IEnumerable
    {
        #region fields
        private IIV mDevice;
        #endregion

        #region constructor
        public RIV(IIV device)
        {
            mDevice = device;
        }
        #endregion

        #region implementation
        /// <summary>
        /// The object must be a boxed long; a boxed int or any other type makes the unboxing cast
        /// throw InvalidCastException.
        /// </summary>
        OAP VAP.UQ(object id)
        {
            return UQ((long)id);
        }
        public MIV UQ(long Id)
        {
            foreach (MIV item in this)
            {
                if (item.NL == Id)
                {
                    return item;
                }
            }

            return null;
        }
        /// <summary>
        /// The two-argument string.Compare is culture-sensitive and case-sensitive, so names that
        /// differ only in case do not match.
        /// </summary>
        public OAP UQ(string FileName)
        {
            foreach (MIV item in this)
            {
                if (string.Compare(item.TL, FileName) == 0)
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        public OAP Z(string FileName)
        {
            return Z(FileName, MediaCategoryType.Audio);
        }
        /// <summary>
        /// Adds through Add and returns the same MIV, bound to this list's device.
        /// </summary>
        public OAP Z(string FileName, MediaCategoryType categoryType)
        {
            MIV item = new MIV(this.mDevice, FileName, categoryType);
            this.Add(item);

            return item;
        }

		#region properties
		public IIV JU
        {
			get
			{
				return mDevice;
			}
		}
		#endregion

        #region inheritance conversion
		bool VAP.CI(OAP item)
		{
			return Contains(item);
		}
		void VAP.Clear()
		{
			Clear();
		}
		bool VAP.UI(OAP item)
		{
			return Remove(item);
		}
		void VAP.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		OAP VAP.this[int index]
		{
			get
			{
				return this[index];
			}
		}
		#endregion
	}
	#endregion

	#region Info
	internal class MIV : NVV, OAP, DNP, UXP, CXP, FXP, IKQ, WRN, WNP, RJP
	{
		public MIV(IIV device, string filename, MediaCategoryType mediaType)
			: base(device, filename, mediaType)
		{
		}

		public MIV(IIV device, NVV.MediaRecord mediaRecord)
			: base(device, mediaRecord)
		{
		}

		public IIV JU
		{
			get
			{
				return AEV.I(((NVV)this).JU);
			}
		}
	}
    #endregion
}
