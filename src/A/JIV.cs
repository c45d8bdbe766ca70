/*
 * Holds artist, album and genre entries as TIV items in a JIV list. A string lookup scans the
 * list, compares each entry's DW through YTV.I and returns the first match or null. The explicit
 * PAP members forward to the base DataItemList's List methods and indexer, converting an SAP with
 * ZGV.I where removal needs it. A TIV keeps its id, sort key, HIV type, story type and feed URL in
 * QT, and its JU builds an RMV whose YV text depends on that type.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace A
{
    #region Artists
    internal class JIV : ZALRELIN.Device.DataItemList<TIV, SAP>, PAP, System.Collections.ICollection, System.Collections.IEnumerable
    {
        #region fields
        private List<TIV> mArtistList;
        #endregion

        #region constructor
        public JIV()
        {
            mArtistList = new List<TIV>();
        }
        #endregion

        #region implementation
        SAP PAP.UQ(string id)
        {
            return UQ(id);
        }
        /// <summary>
        /// The string is compared with DW, the sort key, and not with the numeric NL; an empty list
        /// or no match returns null.
        /// </summary>
        public TIV UQ(string id)
        {
            foreach(TIV artistItem in this)
            {
                if (YTV.I(artistItem.DW, id))
                {
                    return artistItem;
                }
            }

            return null;
        }
		#endregion
		#region inheritance conversion
		void PAP.Clear()
		{
			base.ListClear();
		}
		void PAP.UI(SAP item)
		{
			base.ListRemove(ZGV.I(item));
		}
		void PAP.RemoveAt(int index)
		{
			base.ListRemoveAt(index);
		}
		bool PAP.CI(SAP item)
		{
			return base.Contains(item);
		}
		SAP PAP.this[int index]
		{
			get
			{
				return base[index];
			}
		}
		#endregion
	}
    #endregion

    #region Artist
    internal class TIV : XKQ<TIV.AIV>, SAP, IJP
	{
		#region Fields
		public class AIV : NKQ
		{
			#region public
			public long Id;
			public string SortKey;
			public string FeedUrl;
			public HIV Type;
			public XOV StoryType;
			#endregion
		}
		private int mIndex;
		#endregion

		#region Constructor
		/// <summary>
		/// The short form sets the story type to XOV.I and the feed URL to an empty string.
		/// </summary>
		public TIV(long id, string sortKey, HIV type)
			: this(id, sortKey, type, XOV.I, string.Empty)
		{
		}
		public TIV(long id, string sortKey, HIV type, XOV storyType, string feedUrl)
		{
            QT.Id = id;
            QT.SortKey = sortKey;
            QT.Type = type;
            QT.StoryType = storyType;
            QT.FeedUrl = feedUrl;
		}
        #endregion

        #region implementation
        /// <summary>
        /// The RMV takes NL as its id and carries the item handler. Only HIV.I, HIV.Z and HIV.DL
        /// assign YV, each from DAV.I with its own key; any other type leaves YV unassigned here.
        /// </summary>
        public YMN JU(SyncItemCompletedHandler itemSync_Completed, object userState) 
        {
            long id = NL;
            RMV result = new RMV(id, this, null, new SyncCompletedHandler(OnSyncCompleted), userState, itemSync_Completed);
            switch (XX)
            {
                case HIV.I:
                    result.YV = DAV.I(24863);
                    break;
                case HIV.Z:
                    result.YV = DAV.I(24874);
                    break;
                case HIV.DL:
                    result.YV = DAV.I(24887);
                    break;
            }
            return result;
        }
        private void OnSyncCompleted(object sender, SyncCompletedEventArgs e)
        {
        }
        #endregion

		#region Properties
		public long NL
		{
			get
			{
                return this.QT.Id;
			}
		}
		public string DW
		{
			get
			{
                return this.QT.SortKey;
			}
		}
		/// <summary>
		/// FeedUrl is the only stored value with a setter. AddData passes the record's FeedURL only
		/// for albums, so artists and genres start with an empty string.
		/// </summary>
		public string FeedUrl
		{
			get
			{
				return this.QT.FeedUrl;
			}
			set
			{
				this.QT.FeedUrl = value;
			}
		}
		public HIV XX
		{
			get
			{
                return this.QT.Type;
			}
		}
		public XOV YP
		{
			get
			{
				return this.QT.StoryType;
			}
		}
		public int Index
		{
			get
			{
				return mIndex;
			}
			set
			{
				mIndex = value;
			}
		}
		#endregion
	}
	#endregion
}
