using System.Collections;
using System.Collections.Generic;

namespace A
{
    internal class IQF : NBF
    {
        private SLF owner;

        /// <summary>
        /// Maps each tag's NHB to the tag and is shared by every page callback, so later pages can
        /// resolve tags from earlier ones.
        /// </summary>
        private Dictionary<string, QMF> tagsById;

        private bool finished;

        public IQF(SLF owner, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(owner.PS.VC, completed, state)
        {
            base.XD = VZF.I(30595);
            this.owner = owner;
            this.tagsById = new Dictionary<string, QMF>();
            owner.KQ.es = ZGK.Loading;
            owner.en = ZGK.Loading;
        }

        protected override bool I(object state)
        {
            base.VF = 9;
            bool flag = true;
            JBF service = base.VF;
            if (null != service)
            {
                using (KBF session = service.DB)
                {
                    this.finished = false;
                    this.owner.EH.ListClear();
                    this.owner.KQ.ListClear();
                    NBF.MBF item = new NBF.MBF(service, session.CB, new ZALRELIN.Device.SyncCompletedHandler(this.OnPageReceived), WZF.I);
                    // With &=, one failed page request makes the final result false while paging
                    // continues. Only the callback or base.RB ends the loop, not the request
                    // result.
                    flag &= base.UE(item);
                    while (!base.RB)
                    {
                        if (this.finished)
                        {
                            break;
                        }
                        NBF.MBF item2 = new NBF.MBF(service, session.DB, new ZALRELIN.Device.SyncCompletedHandler(this.OnPageReceived), WZF.I);
                        flag &= base.UE(item2);
                        base.ZF();
                    }
                }
            }
            // && short-circuits, so base.I runs only if every request passed. It also runs when
            // there is no service, because flag stays true.
            return flag && base.I(state);
        }

        private void OnPageReceived(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.Success)
            {
                VQK response = e.SyncResult as VQK;
                // A usable page has a DataArray payload whose list holds at least three entries,
                // and the third (index 2) carries the records. Anything else, including a failed
                // result, falls through to finished = true.
                if (null != response && response.I == WQK.DataArray && ((ArrayList)response.I).Count > 2)
                {
                    TQK records = ((ArrayList)response.I)[2] as TQK;
                    // A third entry that is not a TQK also ends paging.
                    if (null == records)
                    {
                        this.finished = true;
                        return;
                    }
                    // First pass: tags are created; a property whose tag comes later in this page is
                    // held until the pass ends, but one whose tag is on a later page is dropped.
                    List<TPF.KPF> pending = new List<TPF.KPF>();
                    foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)records)
                    {
                        EPF info = GPF.anr(entry);
                        // Records whose CB is not FPF.Z are ignored in this pass unless anr yields
                        // a TPF.KPF. FPF.Z records become tags.
                        if (info.CB != GPF.FPF.Z)
                        {
                            object value = GPF.anr(entry);
                            TPF.KPF property = value as TPF.KPF;
                            if (null != property)
                            {
                                QMF tag;
                                if (this.tagsById.TryGetValue(property.I, out tag))
                                {
                                    this.AddProperty(tag, property);
                                }
                                else
                                {
                                    pending.Add(property);
                                }
                            }
                        }
                        else
                        {
                            TPF record = GPF.I<TPF>(entry);
                            QMF tag = new QMF(this.owner, record);
                            this.owner.KQ.ListAdd(tag);
                            tag.AU();
                            // Add throws ArgumentException for an NHB already seen in this run,
                            // including one from an earlier page.
                            this.tagsById.Add(tag.NHB, tag);
                        }
                    }
                    foreach (TPF.KPF property in pending)
                    {
                        QMF tag;
                        if (this.tagsById.TryGetValue(property.I, out tag))
                        {
                            this.AddProperty(tag, property);
                        }
                    }
                    // The second pass builds groups only after every tag of this page exists, so a
                    // group can link to tags from this page or earlier ones. Tag ids that are not
                    // found are skipped.
                    foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)records)
                    {
                        EPF info = GPF.anr(entry);
                        if (info.CB == GPF.FPF.AB)
                        {
                            RMF group = new RMF(this.owner, GPF.I<IPF>(entry));
                            this.owner.EH.ListAdd(group);
                            group.AU();
                            foreach (string tagId in group.NHB)
                            {
                                QMF tag;
                                if (this.tagsById.TryGetValue(tagId, out tag))
                                {
                                    QMF.BMF link = new QMF.BMF();
                                    // Each link records the group's TB and the tag, and is added
                                    // to that tag's own EH list.
                                    link.VH = group.TB;
                                    link.I = tag;
                                    tag.EH.ListAdd(link);
                                    link.AU();
                                }
                            }
                        }
                    }
                    return;
                }
            }
            this.finished = true;
        }

        /// <summary>
        /// The property's CB chooses the target list. BB, CB, GB and HB go through ZLF into GH, FH,
        /// KH and DU. DB goes through DMF into IH, EB through FMF into NH, and FB through CMF into
        /// HH. Any other CB is ignored. If CB does not match the runtime subtype, the cast throws
        /// InvalidCastException.
        /// </summary>
        private void AddProperty(QMF tag, TPF.KPF property)
        {
            object value = property;
            switch (property.CB)
            {
                case GPF.FPF.BB:
                    {
                        QMF.ZLF entry = new QMF.ZLF((TPF.OPF)value);
                        tag.GH.ListAdd(entry);
                        entry.AU();
                        break;
                    }
                case GPF.FPF.CB:
                    {
                        QMF.ZLF entry = new QMF.ZLF((TPF.OPF)value);
                        tag.FH.ListAdd(entry);
                        entry.AU();
                        break;
                    }
                case GPF.FPF.DB:
                    {
                        QMF.DMF entry = new QMF.DMF((TPF.RPF)value);
                        tag.IH.ListAdd(entry);
                        entry.AU();
                        break;
                    }
                case GPF.FPF.EB:
                    {
                        QMF.FMF entry = new QMF.FMF((TPF.QPF)value);
                        tag.NH.ListAdd(entry);
                        entry.AU();
                        break;
                    }
                case GPF.FPF.FB:
                    {
                        QMF.CMF entry = new QMF.CMF((TPF.PPF)value);
                        tag.HH.ListAdd(entry);
                        entry.AU();
                        break;
                    }
                case GPF.FPF.GB:
                    {
                        QMF.ZLF entry = new QMF.ZLF((TPF.OPF)value);
                        tag.KH.ListAdd(entry);
                        entry.AU();
                        break;
                    }
                case GPF.FPF.HB:
                    {
                        QMF.ZLF entry = new QMF.ZLF((TPF.OPF)value);
                        tag.DU.ListAdd(entry);
                        entry.AU();
                        break;
                    }
            }
        }
    }
}
