/*
 * Item list of one folder. It passes list changes on to the owning folder, looks items up by media
 * id (QL, OD) and removes them by item id (SL); items built by MXF's constructors share one value
 * for both ids.
 */
namespace A
{
	using D;
	using System;
	using ZALRELIN.Device;

	internal class KXF : DataItemList<MXF, OCI>, HWH, PCI
	{
		private JXF owner;

		public KXF(JXF owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// After the base handles the change, kinds I, Z and HB call BAB on the owner, but only
		/// while the owner is in state IWH.Z.
		/// </summary>
		protected override void OL(NWH change)
		{
			base.OL(change);

			switch (change.I)
			{
				case JWH.I:
				case JWH.Z:
				case JWH.HB:
				{
					if (this.owner.FAB == IWH.Z)
					{
						this.owner.BAB();
					}
					break;
				}
				case JWH.AB:
				{
					int result = ((FTB)this.owner.IGB).NHB();
					break;
				}
			}
		}

		OCI PCI.I(object id)
		{
			return this.I((long)id);
		}

		public OCI I(long id)
		{
			MXF item = new MXF(this.owner, id);
			Add(item);
			return item;
		}

		public OCI QL(long id)
		{
			MXF item;

			foreach (OCI entry in (System.Collections.Generic.IEnumerable<OCI>)this)
			{
				item = WFG.I(entry);
				if (item.KL == id)
				{
					return item;
				}
			}

			return null;
		}

		OCI PCI.QL(object id)
		{
			return this.OD((long)id);
		}
		public OCI OD(long id)
		{
			MXF item;

			foreach (OCI entry in (System.Collections.Generic.IEnumerable<OCI>)this)
			{
				item = WFG.I(entry);
				if (item.KL == id)
				{
					return item;
				}
			}

			return null;
		}

		bool PCI.SL(object id)
		{
			return this.SL((long)id);
		}

		/// <summary>
		/// Scans from the end, so when ids are duplicated the last matching item is removed;
		/// returns false when nothing matches.
		/// </summary>
		public bool SL(long id)
		{
			for (int index = Count - 1; index >= 0; index--)
			{
				OCI entry = base[index];
				if ((long)((VBI)entry).TB == id)
				{
					base.RemoveAt(index);
					return true;
				}
			}

			return false;
		}

		bool PCI.QN(OCI item)
		{
			return base.Contains(item);
		}

		void PCI.Clear()
		{
			base.Clear();
		}

		bool PCI.RN(OCI item)
		{
			return base.Remove(item);
		}

		void PCI.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		OCI PCI.get_SN(int index)
		{
			return base[index];
		}
	}
}
