/*
 * A calendar entry kept in QBF. It holds a reference to its owning OBF, so its edits can be queued
 * there as JCF commands.
 */
using System;
using ZALRELIN.Device;

using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal class PBF : PMH<QMH>, DKH, ZJK, EKH, XVD, ANH, YJK
    {
        private OBF owner;
        private bool isLocal;
        private bool isReminder;


        public PBF(OBF owner)
        {
            this.owner = owner;
            // The Random is seeded from a new Guid's hash, so entries created in quick succession
            // get different random ids; uniqueness is not checked.
            this.AQ.id = new Random(Guid.NewGuid().GetHashCode()).Next();
        }

        /// <summary>
        /// Builds a local, non-reminder calendar from a device record. The title is stored in both
        /// GC and IF, and JF is set from the string table.
        /// </summary>
        internal PBF(OBF owner, CalendarRecord record)
            : this(owner)
        {
            this.owner = owner;
            this.WC = record.I;
            this.GC = record.title;
            this.IF = record.title;
            this.JF = XNF.I(4570);
            this.IsLocal = true;
            this.IsReminder = false;
        }

        internal PBF(OBF owner, QMH data)
            : this(owner)
        {
            // Replaces AQ completely, so the random id set by this(owner) is overwritten by the
            // one in data.
            this.AQ = data;
        }

        public bool IsLocal
        {
            get { return this.isLocal; }
            set { this.isLocal = value; }
        }

        public bool IsReminder
        {
            get { return this.isReminder; }
            set { this.isReminder = value; }
        }


        /// <summary>
        /// Builds a JCF for this entry and queues it on the owner; the queued command is run later
        /// by WriteChanges.
        /// </summary>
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

        /// <summary>
        /// Copies only WC and GC; every other field keeps its current value.
        /// </summary>
        public void TD(object other)
        {
            DKH infomationObject = other as DKH;
            if (infomationObject != null)
            {
                WC = infomationObject.WC;
                GC = infomationObject.GC;
            }
        }
    }
}
