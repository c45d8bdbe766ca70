using System;
using System.Collections.Generic;

using ZALRELIN.Device.IOS.Protocols;
using A;
using ZALRELIN.Device.IOS.PList.XML;

namespace A
{
    partial class ECF : RLK
    {
        /// <summary>
        /// Shared sync object: GZ.PC takes and releases the lock, RD receives calendars and QD
        /// receives events.
        /// </summary>
        private OBF calendarSync;
        private string syncFlag;
        public ECF(OBF opCalendarSync, string sync_flag)
        {
            calendarSync = opCalendarSync;
            syncFlag = sync_flag;
        }

        protected override bool I(object state)
        {
            bool bRet = ExecuteImportingCalendar();

            return bRet;
        }

        /// <summary>
        /// Always returns true; a failure shows up only as an exception, raised after the finally
        /// blocks have released the session and the lock.
        /// </summary>
        private bool ExecuteImportingCalendar()
        {
            // The lock is taken before the session is created, so the outer finally at the end
            // releases it even when the RZE constructor throws.
            calendarSync.GZ.PC.I(AMDeviceResKey.ITunesSyncLock);
            try
            {
                UZE mobileSync = new RZE(calendarSync.GZ.PC.I.I
                    , syncFlag);
                try
                {
                    // Order matters: ImportEvents drops events whose calendar is not yet in RD, so
                    // calendars must be imported first.
                    ImportCalendars(mobileSync);
                    ImportEvents(mobileSync);
                    
                    WF(mobileSync);
                }
                finally
                {
                    ((IDisposable)mobileSync).Dispose();
                }
            }
            finally
            {
                calendarSync.GZ.PC.Z(AMDeviceResKey.ITunesSyncLock);
            }

            return true;
        }

        private bool ImportCalendars(UZE act)
        {
            // A null or empty list adds nothing and still returns true.
            IList<QMH> items = act.AB();
            if (items != null)
            {
                if (items.Count > 0)
                {
                    foreach (QMH item in items)
                    {                        
                        // An id already found in RD is skipped.
                        DKH record = calendarSync.RD.UD(item.id);
                        if (record != null)
                            continue;

                        PBF record2 = new PBF(calendarSync);
                        ((VVD<QMH>)record2).AQ = item;
                        calendarSync.RD.Add(record2);
                    }
                }
            }

            return true;
        }

        private bool ImportEvents(UZE act)
        {
            IList<SMH> items = act.BB();
            if (items != null)
            {
                if (items.Count > 0)
                {
                    foreach (SMH item in items)
                    {
                        // item.Z is the event's calendar row id; an event with Z = 7 is skipped
                        // silently when RD has no calendar 7.
                        int RowId = item.Z;

                        DKH calendar = calendarSync.RD.UD(RowId);
                        if (calendar != null)
                        {
                            IKH record = calendarSync.QD.UD(item.AB);
                            if (record != null)
                                continue;

                            SBF record2 = new SBF(calendarSync);
                            ((VVD<SMH>)record2).AQ = item;
                            calendarSync.QD.Add(record2);
                        }
                    }
                }
            }

            return true;
        }
    }
}
