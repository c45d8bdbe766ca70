/*
 * Task that copies an application's archive to a target: it first runs a WAB task to produce the
 * archive on the device, then copies that file out, giving each step a 0.5 share passed to
 * base.KE.
 */
namespace A
{
	internal class IBF : RLK
	{
		private HBF application;

		private VYJ target;

		public IBF(HBF application, VYJ target, BKK callback, object state) : base(callback, state)
		{
			this.application = application;
			this.target = target;
		}

		protected override bool I(object state)
		{
			bool result = false;
			YEB connection = application.Owner.GZ.PC;
			WAB archive = new WAB(connection, application.HC, (BKK)null, DOF.I);
			if (base.KE((MMK)archive, 0.5))
			{
				// The archive path comes from the finished WAB task, not from FC's fixed pattern.
				string archivePath = archive.UF;
				if (application.Owner.GZ.MC.JB(archivePath))
				{
					MMK copy = application.Owner.GZ.MC.Z(archivePath, target, null, DOF.I);
					result = base.KE(copy, 0.5);
				}
				else
				{
					// When the archive file is missing, the error object and its numeric code are
					// stored on the task and result stays false.
					MFE error = new MFE(archivePath);
					base.UF = error;
					base.QC = (int)((LFE)error).I;
				}
			}
			return result;
		}
	}
}
