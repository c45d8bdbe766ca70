/*
 * Turns a playlist's change state into sync work. An item change, add or remove while WY is
 * Unchanged calls base.CG. JU picks an Add, Delete or Update task from WY and the Pending flag in
 * ql, appends the tasks of every changed item, and returns all of them in one QAN. Completing the
 * Add task clears Pending.
 */
using ZALRELIN.Device;

namespace A
{
	internal partial class PIV : XKQ<VMV.BMV>, LAP, ANP, JNP, RJP, IKQ, WRN
	{
		private void JU(object sender, HKQ e)
		{
			MKQ action = e.I;
			if (action == MKQ.ItemChanged || action == MKQ.ItemAdded || action == MKQ.ItemRemoved)
			{
				if (base.WY == RKQ.Unchanged)
				{
					base.CG();
				}
			}
		}

		private void SetPending(bool pending)
		{
			if (pending)
			{
				this.ql |= BNP.Pending;
			}
			else
			{
				this.ql &= ~BNP.Pending;
			}
		}

		/// <summary>
		/// Builds the tasks and passes them to the owning library through I.AU. OIV.JU calls JU
		/// directly instead, because it hands the tasks to kk.I itself.
		/// </summary>
		public XJN LL(SyncItemCompletedHandler itemCompleted, object state)
		{
			YMN ymn = this.JU(itemCompleted, state);
			this.I.AU(ymn);
			return ymn;
		}

		internal YMN JU(SyncItemCompletedHandler itemCompleted, object state)
		{
			QAN qan = new QAN((SyncCompletedHandler)null, (SyncCompletedHandler)null, (SyncItemCompletedHandler)null, state);
			RKQ wy = base.WY;
			if (wy == RKQ.Added)
			{
				qan.YV(this.CreateItemTask(itemCompleted, state, SRN.Add, new SyncCompletedHandler(this.OnTaskCompleted)));
			}
			else
			{
				if (wy == RKQ.Deleted)
				{
					// A Deleted playlist still flagged Pending gets no Delete task: DH runs, and
					// itemCompleted, if set, receives Success at once. Likewise, a Modified
					// Pending playlist gets no Update task.
					if ((this.ql & BNP.Pending) == BNP.Pending)
					{
						this.DH();
						if (itemCompleted != null)
						{
							itemCompleted(this, new SyncItemCompletedEventArgs(state, this, PRN.Success, 0, string.Empty, SRN.Delete));
						}
					}
					else
					{
						qan.YV(this.CreateItemTask(itemCompleted, state, SRN.Delete, KHV.I));
					}
				}
				else
				{
					if (wy == RKQ.Modified)
					{
						if ((this.ql & BNP.Pending) != BNP.Pending)
						{
							qan.YV(this.CreateItemTask(itemCompleted, state, SRN.Update, KHV.I));
						}
					}
				}
			}
			// Changed items are added in every state, including Unchanged, so item edits sync even
			// when the playlist itself did not change.
			SIV[] changes = this.IG.GetChanges();
			for (int i = 0; i < changes.Length; ++i)
			{
				SIV siv = changes[i];
				qan.YV(siv.JU(itemCompleted, state));
			}
			return qan;
		}

		private KKQ CreateItemTask(SyncItemCompletedHandler itemCompleted, object state, SRN kind, SyncCompletedHandler completed)
		{
			return new RMV(this.NL, this, new OMN(this.RunTask), completed, state, itemCompleted, kind);
		}

		private bool RunTask(YMN task, object state)
		{
			return true;
		}

		private void OnTaskCompleted(object sender, SyncCompletedEventArgs e)
		{
			this.SetPending(false);
		}

		object RJP.NL
		{
			get
			{
				return base.QT.I;
			}
		}

		public long NL
		{
			get
			{
				return base.QT.I;
			}
		}

		public string Title
		{
			get
			{
				return base.QT.vl;
			}
			set
			{
				base.QT.vl = value;
			}
		}

		public string TL
		{
			get
			{
				return this.NL.ToString();
			}
		}

		public HNP Category
		{
			get
			{
				return this.qk;
			}
		}

		public bool IsPending
		{
			get
			{
				return (this.ql & BNP.Pending) == BNP.Pending;
			}
		}

		public BNP GL
		{
			get
			{
				return this.ql;
			}
		}

		public NIV IG
		{
			get
			{
				return this.qj;
			}
		}

		WAP LAP.IG
		{
			get
			{
				return this.qj;
			}
		}

		public OIV Owner
		{
			get
			{
				return this.I;
			}
		}

		private OIV I;

		private NIV qj;

		private HNP qk;

		private BNP ql;
	}
}
