/*
 * Record reader that passes fixed static read and write path maps and the None option to the RNF
 * base; the device directory is only stored.
 */
using System.Collections.Generic;


namespace ZALRELIN.Device.IOS
{
	class ZNF : RNF
	{
		private static readonly Dictionary<string, string> s_readers = new Dictionary<string, string>()
            {
                { VZF.I(22474), VZF.I(22555) },
                { VZF.I(22648), VZF.I(22729) },
                { VZF.I(22834), VZF.I(22915) }
            };

        private static readonly Dictionary<string, string> s_writer = new Dictionary<string, string>()
            {
                { VZF.I(22994), VZF.I(23059) },
                { VZF.I(23112), VZF.I(23171) }
            };
        XYE m_vdir;

		public ZNF(XYE vdir): base(s_readers, s_writer, RNF.QNF.None)
		{
			m_vdir = vdir;
		}
	}
}
