/*
 * An event entry kept in RBF, with its own alarm list (UBF) and attendee list (XBF); its edits are
 * queued on the owning OBF as JCF commands. TD fills this event from another IKH, copying its
 * fields and turning each alarm's CE into a new alarm, with the largest CE added first.
 */
using System;
using ZALRELIN.Device;

using ZALRELIN.Device.IOS.Calendars;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.AFC;

namespace A
{
    internal class SBF : RMH<SMH>, IKH, ZJK, HKH, XVD, ANH, WKH, YJK
    {
        private OBF owner;
        private UBF alarms;
        private XBF attendees;
        /// <summary>
        /// Shared by all instances and created on first use in TD.
        /// </summary>
        static private System.Comparison<LKH> alarmComparison;


        public SBF(OBF owner)
        {
            this.owner = owner;
            this.alarms = new UBF();
            this.attendees = new XBF();

            // A random id, seeded from a new Guid's hash like the other entry types.
            this.AQ.AB = new Random(Guid.NewGuid().GetHashCode()).Next();

        }

        public MMK LB(DKK info, object tag)
        {
            RLK command = this.GZ(info, tag);
            this.owner.HZ(command);
            return command;
        }
        internal RLK GZ(DKK info, object tag)
        {
            return new JCF(this, info, tag);
        }

        public void TD(object obj)
        {
            IKH eventobj = obj as IKH;
            if (eventobj != null)
            {
                WC = eventobj.WC;
                JQ = eventobj.JQ;
                KQ = eventobj.KQ;
                GC = eventobj.GC;
                CQ = eventobj.CQ;
                BQ = eventobj.BQ;
                PQ = eventobj.PQ;
                EQ = eventobj.EQ;
                FQ = eventobj.FQ;
                GQ = eventobj.GQ;
                IQ = eventobj.IQ != DateTime.MinValue ? eventobj.IQ : DateTime.MinValue;
                IF = eventobj.IF;
                JF = eventobj.JF;
                RK = eventobj.RK;
                // NQ becomes true only when the source has at least one alarm.
                NQ = eventobj.AE != null && eventobj.AE.Count > 0;
                RQ = eventobj.RQ;
                HG = eventobj.HG;
                MQ = eventobj.MQ;
                OQ = eventobj.OQ;
                HQ = eventobj.HQ;
                UQ = eventobj.UQ;
                SQ = eventobj.SQ;
                TQ = eventobj.TQ;
                if (eventobj.AE != null)
                {
                    if (eventobj.AE.Count > 0)
                    {
                        // A copy of the source alarms is sorted, so the source list keeps its own
                        // order.
                        System.Collections.Generic.List<LKH> alarmItems = new System.Collections.Generic.List<LKH>(eventobj.AE);
                        alarmItems.Sort(alarmComparison ?? (alarmComparison = new Comparison<LKH>(SBF.CompareAlarms)));
                        foreach (LKH alarmItem in alarmItems)
                        {
                            // Each alarm is added with CE times 60; for example, CE values 5 and
                            // 15 add 900 first and then 300. This list is not cleared first, so
                            // the new alarms are added after any already present.
                            LKH temp = alarms.JB(alarmItem.CE * 60);
                        }
                    }
                }
            }
        }

        public MKH AE
        {
            get { return this.alarms; }
        }

        public KKH BE
        {
            get { return this.attendees; }
        }

        /// <summary>
        /// Compares obj2 with obj1, reversing the usual order so the larger CE sorts first. For
        /// example, comparing 5 with 15 gives a positive result, which puts 15 ahead.
        /// </summary>
        static private int CompareAlarms(LKH obj1, LKH obj2)
        {
            long temp = obj2.CE;
            return temp.CompareTo(obj1.CE);
        }
    }
}
