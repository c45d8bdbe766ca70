/*
 * Holds a library's playlists. When a change event leaves a playlist Deleted, FG is called on each
 * of its items. New playlists are made pending with full edit rights, and UQ matches TL ignoring
 * case.
 */
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
	internal class XIV : DataItemList<PIV, LAP>, QAP, ICollection, IEnumerable
	{
		internal XIV(OIV owner)
		{
			this.owner = owner;
		}

		protected override void CX(HKQ e)
		{
			base.CX(e);
			PIV piv = SEV.I(e.I);
			if (piv.WY == RKQ.Deleted)
			{
				foreach (DAP dap in piv.IG)
				{
					((IKQ)dap).FG();
				}
			}
		}

		public LAP Z(string title, HNP category)
		{
			PIV piv = new PIV(this.owner, 0L, title, category, BNP.CanRename | BNP.CanDelete | BNP.CanEdit | BNP.Pending | BNP.Visible | BNP.CanReorder);
			this.Add(piv);
			return piv;
		}

		public PIV RG
		{
			get
			{
				foreach (LAP lap in this)
				{
					PIV result = SEV.I(lap);
					if (result.Category == HNP.Playlist)
					{
						return result;
					}
				}
				// With no Playlist-category entry, reading RG adds a new pending playlist, so this
				// getter can change the collection.
				return SEV.I(this.Z(DAV.I(125956), HNP.Playlist));
			}
		}

		LAP QAP.RG
		{
			get
			{
				return this.RG;
			}
		}

		public PIV UQ(string key)
		{
			foreach (LAP lap in this)
			{
				PIV piv = SEV.I(lap);
				// TL is the id as text, so a key of 12 finds the playlist whose NL is 12.
				if (string.Compare(piv.TL, key, true) == 0)
				{
					return piv;
				}
			}
			return null;
		}

		LAP QAP.UQ(string key)
		{
			return this.UQ(key);
		}

		public OIV JU
		{
			get
			{
				return this.owner;
			}
		}

		void QAP.Clear()
		{
			base.Clear();
		}

		bool QAP.UI(LAP item)
		{
			return base.Remove(item);
		}

		void QAP.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		LAP QAP.get_DR(int index)
		{
			return base[index];
		}

		private OIV owner;
	}
}
