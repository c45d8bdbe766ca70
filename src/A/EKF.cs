/*
 * A group of items in a DKF library that builds its save work from its own change state.
 * CreateSaveTask picks a group-level task from BU and the DJH.pj flag, then appends a task for
 * each changed item. LB hands that composite to the library, while DKF.GZ queues it directly. Once
 * the YVD.pj group task completes, OnSaved clears DJH.pj.
 */
using AXM;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace A
{
	internal partial class EKF : VVD<BMF.AMF>, SNH, OJH, NJH, DNH, XVD, YJK
	{
		public MMK LB(DKK itemCallback, object state)
		{
			RLK task = CreateSaveTask(itemCallback, state);
			library.HZ(task);
			return task;
		}

		/// <summary>
		/// A group still flagged DJH.pj gets no device task for YVD.pk or YVD.pl; for YVD.pk it
		/// instead calls YQ and reports AKK.I to itemCallback at once.
		/// </summary>
		internal RLK CreateSaveTask(DKK itemCallback, object state)
		{
			GNK task = new GNK(null, null, null, state);
			switch (BU)
			{
				case YVD.pj:
					task.UF(CreateItemTask(itemCallback, state, FKK.I, new BKK(OnSaved)));
					break;
				case YVD.pk:
					if ((flags & DJH.pj) != DJH.pj)
					{
						task.UF(CreateItemTask(itemCallback, state, FKK.Z, WQF.I));
					}
					else
					{
						YQ();
						if (itemCallback != null)
						{
							itemCallback(this, new EKK(state, this, AKK.I, 0, string.Empty, FKK.Z));
						}
					}
					break;
				case YVD.pl:
					if ((flags & DJH.pj) != DJH.pj)
					{
						task.UF(CreateItemTask(itemCallback, state, FKK.AB, WQF.I));
					}
					break;
			}
			FKF[] changes = IT.GetChanges();
			for (int i = 0; i < IUF.I(changes); i++)
			{
				FKF item = changes[i];
				task.UF(((JEF)item).GZ(itemCallback, state));
			}
			return task;
		}

		private HWD CreateItemTask(DKK itemCallback, object state, FKK kind, BKK completed)
		{
			HWD hwd = new IMF(WC, this, new DLK(CompleteTask), completed, state, itemCallback, kind);
			return hwd;
		}

		private bool CompleteTask(RLK task, object state)
		{
			return true;
		}

		private void OnSaved(object sender, CKK e)
		{
			SetNewFlag(false);
		}

		private void OnItemsChanged(object sender, DWD e)
		{
			// Only the pl, Z and pj actions count, and only while BU is YVD.Z.
			ZVD action = e.I;
			if (action == ZVD.pl || action == ZVD.Z || action == ZVD.pj)
			{
				if (BU == YVD.Z)
				{
					XT();
				}
			}
		}

		private void SetNewFlag(bool value)
		{
			if (value)
			{
				flags |= DJH.pj;
			}
			else
			{
				flags &= ~DJH.pj;
			}
		}

		object DNH.WC => AQ.I;
		public long WC => AQ.I;

		public string Title
		{
			get
			{
				return AQ.uf;
			}
			set
			{
				AQ.uf = value;
			}
		}
		public string NC => WC.ToString();
		public QJH Category => category;
		public bool GZ => (flags & DJH.pj) == DJH.pj;
		public DJH XC => flags;
		public HKF IT => items;
		TNH SNH.IT => items;

		public DKF Library => library;

		private DKF library;

		private HKF items;

		private QJH category;

		private DJH flags;
	}
}
