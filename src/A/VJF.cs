namespace A
{
    using System;
    using System.Collections.Generic;

    using IOSConnection;
    using WUL;
    using ZALRELIN.Device.IOS;

    internal class VJF : ITK
    {
        private MJF applications;

        public VJF(MJF applications, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(completed, state)
        {
            this.applications = applications;
        }

        /// <summary>
        /// Returns true whether or not the reader opens or yields groups; in those cases the
        /// collection is left unchanged.
        /// </summary>
        protected override bool I(object state)
        {
            RQK groups = default(RQK);
            using (JZE reader = new JZE(applications.IGB.PS.VC))
            {
                if (((QBF)reader).BB())
                {
                    if (reader.DB())
                    {
                        if (((QBF)reader).DB(ref groups))
                        {
                            ReadGroups(reader, groups);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// ReadGroups and ReadEntry call each other, so nested lists of any depth are flattened
        /// into the collection, with recursion as deep as the nesting. Elements that KAG.I or JAG.I
        /// do not convert are skipped.
        /// </summary>
        private void ReadGroups(JZE reader, RQK groups)
        {
            object current;
            System.Collections.IEnumerator outer = groups.GetEnumerator();
            try
            {
                while (outer.MoveNext())
                {
                    current = outer.Current;
                    RQK group = KAG.I(current);
                    if (group != null)
                    {
                        object item;
                        System.Collections.IEnumerator enumerator = group.GetEnumerator();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                item = enumerator.Current;
                                TQK entry = JAG.I(item);
                                if (entry != null)
                                {
                                    ReadEntry(reader, entry);
                                }
                            }
                        }
                        finally
                        {
                            System.IDisposable disposable;
                            if ((disposable = (enumerator as System.IDisposable)) != null)
                            {
                                disposable.Dispose();
                            }
                        }
                    }
                }
            }
            finally
            {
                System.IDisposable disposable2;
                if ((disposable2 = (outer as System.IDisposable)) != null)
                {
                    disposable2.Dispose();
                }
            }
        }

        private void ReadEntry(JZE reader, TQK entry)
        {
            RQK children;
            // An entry with a child list under VZF.I(4765) is treated only as a container and
            // never becomes an item itself.
            if ((children = entry.CB(VZF.I(4765), IAG.I)) != null)
            {
                ReadGroups(reader, children);
            }
            else
            {
                string text = entry.GB(VZF.I(4784), string.Empty);
                // The VZF.I(4784) field is used first, with a fallback to VZF.I(4817) when it is
                // empty or lacks VZF.I(1048); an entry with neither value is skipped.
                if (string.IsNullOrEmpty(text) || !text.Contains(VZF.I(1048)))
                {
                    text = entry.GB(VZF.I(4817), string.Empty);
                }
                if (!string.IsNullOrEmpty(text))
                {
                    // Entries whose VZF.I(4852) field is non-empty are skipped.
                    if (string.IsNullOrEmpty(entry.GB(VZF.I(4852), string.Empty)))
                    {
                        OJF application = new OJF(applications.IGB);
                        OJF.NJF info = application.BT;
                        info.x = text;
                        info.FB = entry.GB(VZF.I(573), string.Empty);
                        info.Z = entry.GB(VZF.I(4873), string.Empty);
                        // DateTime.MinValue is the fallback argument passed to JB.
                        info.ai = entry.JB(VZF.I(4896), DateTime.MinValue);
                        // Ids that amq accepts get CC and all others get AC; UJF may later OR
                        // further flags into the same item.
                        if (UJF.amq(info.x))
                        {
                            info.ag |= IYH.CC;
                        }
                        else {
                            info.ag |= IYH.AC;
                        }
                        // ListAdd is called for each qualifying entry without looking up existing
                        // ids, so an id that appears twice yields two items.
                        applications.ListAdd(application);
                        application.AU();
                    }
                }
            }
        }
    }
}
