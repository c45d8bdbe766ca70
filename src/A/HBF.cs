/*
 * Represents one application on a device: its data lives in the GBF record AQ, and the properties
 * read straight from it. Install (WB) and uninstall (LB) run as JBF and NBF tasks. The DJH flags
 * track an install in progress and a deleted state, and the finish handlers update them before
 * calling YQ. FC opens the application's archive stream, first building the archive with a WAB
 * task if it is not already there. EC copies that archive out through IBF, and YB writes the
 * stored icon bytes to a target.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DMD = ZALRELIN.Device;


namespace A
{
	internal class HBF : VVD<HBF.GBF>, UJH, XIH, WIH, XVD, YJK, ANH
	{
		private EBF owner;

		private DJH flags;

		public HBF(EBF owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Fills name fields from the path only; identifier, version and sizes stay at their
		/// defaults until a loader or JBF sets them.
		/// </summary>
		public HBF(EBF owner, string path)
		{
			this.owner = owner;
			AQ.EB(path);
		}

		public event EventHandler GD;

		public event EventHandler JD;

		internal void ClearDeletedFlag()
		{
			flags &= ~DJH.Deleted;
		}

		protected void OnGD(EventArgs e)
		{
			EventHandler handler = GD;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected void OnJD(EventArgs e)
		{
			EventHandler handler = JD;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Returns an unstarted NBF only when the base state BU is Ready and the Deleted flag is
		/// clear. If the entry is already marked Deleted, it calls YQ and returns null, and it also
		/// returns null in any non-Ready state. Callers must therefore handle null.
		/// </summary>
		public RLK CreateUninstallTask(DKK progress, object state)
		{
			YVD dataState = base.BU;
			if (dataState == YVD.Ready)
			{
				if ((flags & DJH.Deleted) == DJH.Deleted)
				{
					YQ();
				}
				else
				{
					return new NBF(this, progress, new BKK(OnUninstallFinished), state);
				}
			}
			return null;
		}

		public MMK LB(DKK progress, object state)
		{
			// May be null (see CreateUninstallTask); FB is called only on a real task, and the
			// same possibly-null value is returned.
			RLK task = CreateUninstallTask(progress, state);
			if (task != null)
			{
				task.FB();
			}
			return task;
		}

		/// <summary>
		/// YQ runs only when the finish arguments, cast to ONK, report GB true; on failure the
		/// entry is left as it was.
		/// </summary>
		private void OnUninstallFinished(object sender, CKK e)
		{
			if (((ONK)e).GB)
			{
				YQ();
			}
		}

		private void OnInstallFinished(object sender, CKK e)
		{
			// Installing is cleared whatever the outcome, so the flag never outlives the task.
			// Deleted is cleared and YQ called only when GB reports success.
			flags &= ~DJH.Installing;
			if (((ONK)e).GB)
			{
				ClearDeletedFlag();
				YQ();
			}
		}

		public MMK WB(ZYJ file, BKK callback, object state)
		{
			return WB(file, ZJH.None, AKH.None, callback, state);
		}

		public MMK WB(ZYJ file, ZJH options, AKH mode, BKK callback, object state)
		{
			// Installing is set before the task starts, so XC already shows it while JBF runs. The
			// two option arguments are not passed on to JBF.
			flags |= DJH.Installing;
			// Delegate.Combine puts OnInstallFinished first, so the flags are updated before the
			// caller's callback sees the result. A null callback leaves only OnInstallFinished.
			JBF task = new JBF(this, file, FOF.I(Delegate.Combine(new BKK(OnInstallFinished), callback)), state);
			task.FB();
			return task;
		}

		public Stream FC(PUK access, FileOptions options)
		{
			// The archive path is the HC identifier joined between two fixed parts by COF.I. If
			// the file already exists on the connection it is opened directly; otherwise a WAB
			// task is started for HC, and the file is opened only when FE reports true. In every
			// other case MFE is thrown with the path.
			string archivePath = COF.I(XNF.I(8), HC, XNF.I(51));
			YEB connection = Owner.GZ.PC;
			if (connection.I.GB(archivePath))
			{
				return connection.I.DB(archivePath, access, options);
			}
			WAB archive = new WAB(connection, HC, (BKK)null, DOF.I);
			((RLK)archive).FB();
			if (((TLK)archive).FE())
			{
				return connection.I.DB(archivePath, access, options);
			}
			throw new MFE(archivePath);
		}

		public MMK EC(VYJ target, BKK callback, object state)
		{
			IBF task = new IBF(this, target, callback, state);
			task.FB();
			return task;
		}

		public MMK YB(VYJ target, Size size, BKK callback, object state)
		{
			// Runs WriteIcon as a task through RLK.UF with an empty name, passing the target and
			// size through unchanged; size is not used when writing.
			RLK task = RLK.UF<VYJ, Size>(string.Empty, new TKK<VYJ, Size>(WriteIcon), target, size, callback, state);
			task.FB();
			return task;
		}

		private bool WriteIcon(RLK task, VYJ target, Size size)
		{
			bool result = false;
			byte[] icon = MC;
			if (icon != null)
			{
				using (Stream stream = target.QB(FileOptions.SequentialScan))
				{
					// Succeeds only when the count returned by FYJ.AB equals BOF.I(icon) for the
					// whole array, so a short write yields false. A null MC skips writing and also
					// yields false.
					result = FYJ.AB(stream, icon, 0, (int)BOF.I(icon)) == (int)BOF.I(icon);
				}
			}
			return result;
		}

		public MMK XB(ZYJ file, BKK callback, object state)
		{
			return null;
		}

		public EBF Owner
		{
			get { return owner; }
		}

		/// <summary>
		/// GC and IC both read Z, the name without extension, but only GC can change it.
		/// </summary>
		public string GC
		{
			get { return AQ.Z; }
			set { AQ.Z = value; }
		}

		public string DD
		{
			get { return AQ.DB; }
		}

		public CJH CD
		{
			get { return CJH.Application; }
		}

		public DateTime PC
		{
			get { return AQ.i; }
		}

		public DateTime BD
		{
			get { return AQ.r; }
		}

		public string HC
		{
			get { return AQ.f; }
		}

		public string IC
		{
			get { return AQ.Z; }
		}

		public string JC
		{
			get { return AQ.BB; }
		}

		public string LC
		{
			get { return AQ.CB; }
		}

		public byte[] MC
		{
			get { return AQ.g; }
		}

		public string NC
		{
			get { return AQ.AB; }
		}

		public string OC
		{
			get { return AQ.h; }
		}

		public string QC
		{
			get { return AQ.FB; }
		}

		public int RC
		{
			get { return AQ.j; }
		}

		public long SC
		{
			get { return AQ.n; }
		}

		public long TC
		{
			get { return AQ.l; }
		}

		public long UC
		{
			get { return AQ.m; }
		}

		public long VC
		{
			get { return AQ.o; }
		}

		public int WC
		{
			get { return AQ.I; }
		}

		public DJH XC
		{
			get { return flags; }
		}

		public YJH YC
		{
			get { return AQ.p; }
		}

		/// <summary>
		/// ZC, GZ, HZ and IZ each test one bit of the YC flags; an entry can carry several of these
		/// bits at once.
		/// </summary>
		public bool ZC
		{
			get { return (YC & YJH.System) == YJH.System; }
		}

		public bool GZ
		{
			get { return (YC & YJH.Shared) == YJH.Shared; }
		}

		public bool IsBoot
		{
			get { return false; }
		}

		public bool HZ
		{
			get { return (YC & YJH.Restricted) == YJH.Restricted; }
		}

		public bool IZ
		{
			get { return (YC & YJH.Hidden) == YJH.Hidden; }
		}

		public DMD.MediaType AD
		{
			get { return DMD.MediaType.Application; }
		}

		public IDictionary<string, string> ED
		{
			get { return AQ.k; }
		}

		VJH UJH.YY
		{
			get { return null; }
		}

		/// <summary>
		/// Plain mutable record that JBF, LBF and MBF fill in directly; it starts with CB set to
		/// the same XNF.I(1) value as EBF.Names and with an empty k dictionary.
		/// </summary>
		public class GBF : WVD
		{
			public int I;

			public string f;

			public string Z;

			public string AB;

			public string BB;

			public string DB;

			public byte[] g;

			public string h;

			public DateTime i;

			public string FB;

			public int j;

			public long l;

			public long m;

			public long n;

			public long o;

			public YJH p;

			public bool q;

			public DateTime r;

			public string CB = XNF.I(1);

			public Dictionary<string, string> k = new Dictionary<string, string>();

			public GBF()
			{
			}

			/// <summary>
			/// A null or empty path changes nothing. Otherwise, for "dir/Sample.pkg", BB becomes
			/// "Sample.pkg", CB becomes "pkg" (the leading dot is trimmed) and Z becomes "Sample",
			/// and DB is derived from BB by RUK.I. A path without an extension sets CB to an empty
			/// string, replacing its default.
			/// </summary>
			public void EB(string path)
			{
				if (!string.IsNullOrEmpty(path))
				{
					BB = Path.GetFileName(path);
					CB = Path.GetExtension(path).TrimStart('.');
					Z = Path.GetFileNameWithoutExtension(path);
					DB = RUK.I(BB);
				}
			}
		}
	}
}
