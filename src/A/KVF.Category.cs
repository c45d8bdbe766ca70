/*
 * A category node holds its items (NVF), its owning device and a flag set. Changes to its items
 * can mark the category itself through the base class. AF turns the category's FAB state into a
 * group of sync tasks, one for the category and one for each changed item. Flag 8 means
 * local-only: such a category is not sent to the device when in state 8 or 16.
 */
using System;
using System.Drawing;
using Utilities.Localization;
using ZALRELIN.Core.Connections;
using VirtualFS;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Connections;
using VirtualFS.Collections;

namespace A
{
	internal class KVF : GTB<JXF.IXF>, CDI, CYH, AYH, GXH, FXH, VBI, FWH, GHK
	{
		private JVF device;

		private NVF items;

		private EYH category;

		private QXH flags;

		private MediaCategoryType mediaCategory;

		/// <summary>
		/// Takes its id and title directly. Flags 900 (built-in) and 399 (MVF.I) differ in that 399
		/// includes bit 8.
		/// </summary>
		public KVF(JVF device, long id, string title, EYH category, MediaCategoryType mediaCategory, QXH flags)
		{
			this.device = device;
			items = new NVF(this);
			((FTB)items).OHB += new MWH(OnItemsChanged);
			this.category = category;
			this.mediaCategory = mediaCategory;
			this.flags = flags;
			BT.I = id;
			BT.aeu = title;
		}

		/// <summary>
		/// Categories built from a device record get Category 4 and flags 391 (1+2+4+128+256),
		/// without bit 8.
		/// </summary>
		public KVF(JVF device, JXF.IXF record) : base(record)
		{
			this.device = device;
			items = new NVF(this);
			((FTB)items).OHB += new MWH(OnItemsChanged);
			category = (EYH)4;
			flags = (QXH)391;
		}

		private void OnItemsChanged(object sender, NWH args)
		{
			JWH changeType = args.I;
			// Change types 16, 1 and 2 on the item list call BAB, but only while FAB is 2.
			if (changeType == (JWH)16 || changeType == (JWH)1 || changeType == (JWH)2)
			{
				if (base.FAB == (IWH)2)
				{
					base.BAB();
				}
			}
		}

		private void SetLocalOnly(bool value)
		{
			if (value)
			{
				flags |= (QXH)8;
				return;
			}
			flags &= ~(QXH)8;
		}

		public AGK AB(SyncItemCompletedHandler itemCompleted, object state)
		{
			ITK task = AF(itemCompleted, state);
			device.OHB(task);
			return task;
		}

		internal ITK AF(SyncItemCompletedHandler itemCompleted, object state)
		{
			RUK rUK = new RUK(null, null, null, state);
			// FAB 4 adds the category with action 1 and clears local-only once that finishes. FAB
			// 8 adds it with action 2, or, when local-only, finishes at once and reports success
			// with result 1. FAB 16 adds it with action 3 unless local-only. Any other state adds
			// no category step.
			switch (base.FAB)
			{
				case (IWH)4:
				{
					rUK.VF(AF(itemCompleted, state, (JHK)1, new SyncCompletedHandler(OnSyncCompleted)));
					break;
				}
				case (IWH)8:
				{
					if ((flags & (QXH)8) != (QXH)8)
					{
						rUK.VF(AF(itemCompleted, state, (JHK)2, CEG.I));
					}
					else
					{
						AU();
						if (itemCompleted != null)
						{
							itemCompleted(this, new SyncItemCompletedEventArgs(state, this, (IHK)1, 0, string.Empty, (JHK)2));
						}
					}
					break;
				}
				case (IWH)16:
				{
					if ((flags & (QXH)8) != (QXH)8)
					{
						rUK.VF(AF(itemCompleted, state, (JHK)3, CEG.I));
					}
					break;
				}
			}
			// Changed items are appended after the category step.
			foreach (LVF item in HBB.GetChanges())
			{
				rUK.VF(item.AF(itemCompleted, state));
			}
			return rUK;
		}

		private ZTB AF(SyncItemCompletedHandler itemCompleted, object state, JHK action, SyncCompletedHandler completed)
		{
			ZTB zTB = new RXF(TB, this, OnSyncStep, completed, state, itemCompleted, action);
			return zTB;
		}

		private bool OnSyncStep(ITK task, object state)
		{
			return true;
		}

		private void OnSyncCompleted(object sender, SyncCompletedEventArgs args)
		{
			SetLocalOnly(false);
		}

		public AGK HB(YIL kind, Size size, SyncCompletedHandler completed, object state)
		{
			throw new NotSupportedException();
		}

		object VBI.TB
		{
			get { return BT.I; }
		}

		public long TB
		{
			get { return BT.I; }
		}

		/// <summary>
		/// Title and LB read the same value.
		/// </summary>
		public string Title
		{
			get { return BT.aeu; }
			set { BT.aeu = value; }
		}

		public string LB
		{
			get { return BT.aeu; }
		}

		public BYH Kind
		{
			get { return (BYH)0; }
		}

		public MediaCategoryType PEB
		{
			get { return mediaCategory; }
		}

		public EYH Category
		{
			get { return category; }
		}

		public bool NHB
		{
			get { return (flags & (QXH)8) == (QXH)8; }
		}

		public QXH OB
		{
			get { return flags; }
		}

		public NVF HBB
		{
			get { return items; }
		}

		DDI CDI.HBB
		{
			get { return items; }
		}

		public JVF IGB
		{
			get { return device; }
		}
	}

}
