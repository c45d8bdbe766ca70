/*
 * A group item built from a database record or from a path; both constructors hand the group's
 * library to the base, but only the record constructor stores the group.
 */
using AXM;
using AXM.MNM;
using MMC;
using ZALRELIN;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace A
{
	internal class FKF : JEF, RNH, ZIH, YIH, XIH, WIH, XVD, YJK, BJH, DNH, AJH
	{
		public FKF(EKF group, JEF.MediaRecord record) : base(group.Library, record)
		{
			this.group = group;
		}

		public FKF(EKF group, string path, MediaCategoryType category) : base(group.Library, path, category)
		{
		}

		public DKF GZ => JUF.I(base.GZ);
		private EKF group;
	}
}
