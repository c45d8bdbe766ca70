/*
 * Builds the entry set for a sync archive. The constructor records two flags from the Major value
 * of iosMgr.VC.I.I. I(state) either reuses the dictionary from m_iosMgr.YB.GB when m_iosMgr.YB.Z
 * is true, or starts an empty one. In that second case it packs the values into an archive from
 * KAF.I through SAF.VF. Both branches first run on_phase_one, which passes domain, directory and
 * file entries to VF. Before that it makes sure several files under m_wocfe exist, by creating
 * them or copying them from related files. HashedName and timpfunc map a name to a file under
 * m_appdata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.MediaDB;
using WUL.Data;
using WUL.DebugLog;
using WUL.Threading.TaskManager;

using IOSConnection;

namespace IOSDevice
{
    internal partial class RLF : ITK
    {
        NYF      m_iosMgr;
        EJL      m_wocfe;
        EJL      m_appdata;
        bool            m_hashIsCampactDir;
        
        bool            m_ios8OrLater;
        Dictionary<string, MAF> m_files;

       // Constructor
        public RLF(NYF iosMgr, EJL wocfe, EJL appdata, SyncCompletedHandler completedHandler, object state )
            : base(completedHandler, state)
        {
            m_iosMgr = iosMgr;
            m_wocfe  = wocfe;
            m_appdata = appdata;

            // m_hashIsCampactDir is true from Major 10 and m_ios8OrLater from Major 8. Example:
            // Major 9 gives false and true.
            m_hashIsCampactDir = iosMgr.VC.I.I.Major >= 10 ? true : false;

            m_ios8OrLater        = iosMgr.VC.I.I.Major >= 8 ? true : false;
        }

        protected override bool I(object state)
        {
            bool success = false;

            // This branch reports success without running any archive job. Only the other branch
            // depends on base.UE.
            if (m_iosMgr.YB.Z)
            {
                m_files = m_iosMgr.YB.GB;
                on_phase_one();
                success = true;
            }
            else
            {
                m_files = new Dictionary<string, MAF>();
                on_phase_one();
                IJL archive = KAF.I(m_iosMgr.VC, m_wocfe, true);
                success = base.UE(SAF.VF(archive, m_files.Values, true));
            }

            return success;
        }

        private IJL timpfunc(string real)
        {
            return m_appdata.IF(HashedName(real));
        }

        /// <summary>
        /// Example: with Major 10 or more, a 41-character name starting "ab" returns
        /// m_appdata.QE.I("ab", name). A name of 20 characters or fewer, a null or empty name, or
        /// any name below Major 10 is returned unchanged.
        /// </summary>
        private string HashedName(string real)
        {
            if (m_hashIsCampactDir && !string.IsNullOrEmpty(real))
            {
                if (real.Length > 20)
                {
                    return m_appdata.QE.I(real.Substring(0, 2), real);
                }
            }

            return real;
        }

        private void on_phase_one()
        {
            // Major 8 or more uses one domain that lists the main store, its -shm and -wal files,
            // copies of all three and a temp store. Below 8, another domain lists three files.
            if (m_ios8OrLater)
            {
                string domain = VZF.I(5658);
                VF(domain, string.Empty,   null, NAF.Directory, (ushort)0x41c9);
                VF(domain, VZF.I(5679),    null, NAF.Directory, (ushort)0x41c9);
                VF(domain, VZF.I(8879),    null, NAF.Domain,    (ushort)0x41c0);


                IJL target;

                // These path pieces match the tail of the host path QLF picks for Major 8 or more.
                IJL CallHistoryDB = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(7482)));
                VF(domain, VZF.I(8922), CallHistoryDB, NAF.File, true, 0x81a4u);

                target = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(9009)));
                // A file whose FJ is false is first opened through VRK.AB with an empty using
                // body, and then target.DF() is called, before the entry goes to VF.
                if( !target.FJ)
                {

                    using( VRK.AB(target) )
                    {

                    }

                    target.DF();
                }
                VF(domain, VZF.I(9060), target, NAF.File, true, 0x81a4u);

                target = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(9155)));
                if (!target.FJ)
                {
                    using (VRK.AB(target))
                    {

                    }

                    target.DF();
                }
                VF(domain, VZF.I(9206), target, NAF.File, true, 0x81a4u);

                target = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(9301)));
                // Copies from the main store fetched above, but only when the target's FJ is
                // false.
                if (!target.FJ)
                {
                    XRK.I(CallHistoryDB, target, true);
                }
                VF(domain, VZF.I(9352), target, NAF.File, true, 0x81a4u);

                target = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(9447)));
                // Here the copy depends on the source's FJ rather than the target's. The source is
                // the same 9009 path handled a few lines above, and the next block follows this
                // pattern with 9155.
                IJL shmSource = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(9009)));
                if (shmSource.FJ)
                {
                    XRK.I(shmSource, target, true);
                }
                VF(domain, VZF.I(9506), target, NAF.File, true, 0x81a4u);

                target = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(9609)));
                IJL walSource = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(9155)));
                if (walSource.FJ)
                {
                    XRK.I(walSource, target, true);
                }
                VF(domain, VZF.I(9668), target, NAF.File, true, 0x81a4u);

                target = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(8182)));
                if (!target.FJ)
                {
                    
                    // A new file is written through a TQK with both keys set to 13 and
                    // XQK.ToProtected. QLF's RestoreDBInfo writes 7 into the same keys for the
                    // file with the same 8182 name.
                    using (System.IO.Stream stream = VRK.AB(target))
                    {
                        TQK nvc = new TQK();
                        nvc[VZF.I(8263)] = 13;
                        nvc[VZF.I(8302)] = 13;

                        nvc.I(stream, XQK.ToProtected);
                    }

                    target.DF();
                }
                VF(domain, VZF.I(9771), target, NAF.File, true, 0x81a4u);

            }
            else
            {

                // Below Major 8 the domain and both directories use 0x41ed. The file under 7525 is
                // the one QLF uses as its source in that range.
                string domain = VZF.I(9896);
                VF(domain, string.Empty, null, NAF.Domain, (ushort)0x41ed);
                VF(domain, VZF.I(5679), null, NAF.Directory, (ushort)0x41ed);
                VF(domain, VZF.I(9925), null, NAF.Directory, (ushort)0x41ed);

                IJL target = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(7525)));
                VF(domain, VZF.I(9964), target, NAF.File, true, 0x81a4u);

                target = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(10035)));
                if (!target.FJ)
                {
                    using (VRK.AB(target))
                    {

                    }

                    target.DF();
                }
                VF(domain, VZF.I(10074), target, NAF.File, true, 0x81a4u);

                target = m_wocfe.IF(ZOK.I(VZF.I(5221), VZF.I(7459), VZF.I(10153)));
                if (!target.FJ)
                {
                    using (VRK.AB(target))
                    {

                    }

                    target.DF();
                }
                VF(domain, VZF.I(10192), target, NAF.File, true, 0x81a4u);
            }
        }


        /// <summary>
        /// Nothing is copied when source.FJ is false. Copy exceptions are logged through VPK.I and
        /// swallowed, and the target is returned either way.
        /// </summary>
        private HJL on_add_file(string real, HJL source)
        {
            IJL target = timpfunc(real);

            try
            {
                if (source.FJ)
                    XRK.I(source, target, true);
            }
            catch (Exception e)
            {
                VPK.I(VZF.I(5970), e);
            }

            return target;
        }
    }
}
