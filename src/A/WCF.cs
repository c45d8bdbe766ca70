/*
 * Holds device info as a list that each load fills with a single UDF built from NewDevice values.
 * KB starts the load directly with FB instead of going through an owner queue. Each load replaces
 * the list's contents, sets syncState to UD and increments version, which TCF adds into its
 * SyncVersion. JB cannot create entries.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using ZALRELIN.Device;

using AutoUpdater;
using A;

namespace A
{
    internal class WCF : List<RLH>, DLH, ICollection<RLH>, IEnumerable<RLH>, IEnumerable, QJK
    {
        CNF connection;
        private RJK syncState;
        private int version;
        private UDF currentInfo;


        internal WCF(CNF connection)
        {
            this.connection = connection;
        }


        public MMK KB(BKK completed, object state)
        {
            RLK process = CreateLoadProcess(completed, state);

            process.FB();

            return process;
        }


        internal RLK CreateLoadProcess(BKK completed, object state)
        {
            // GetDeviceInfoCompleted is passed as the process's DLK delegate, separately from
            // completed.
            return new RLK("DeviceInfo", new DLK(GetDeviceInfoCompleted), null, completed, state);
        }


        /// <summary>
        /// Returns true on every run. It clears the list, then adds one UDF whose publisher is "1"
        /// + DevicePublisher and whose second string is category, "1" + type and "0" joined by
        /// dashes; for example, category A and type B give "A-1B-0". Clearing first leaves exactly
        /// one entry after each run.
        /// </summary>
        bool GetDeviceInfoCompleted(RLK process, object state)
        {

            Clear();

            UDF info = new UDF(0, "1" + NewDevice.DevicePublisher, string.Format("{0}-{1}-{2}", NewDevice.DeviceCategory, "1" + NewDevice.DeviceType, "0"), SLH.I);



            base.Add(info);

            currentInfo = info;


            this.syncState = RJK.UD;
            this.version++;

            return true;
        }





        /// <summary>
        /// Entries come only from a load, and both JB overloads throw NotSupportedException.
        /// </summary>
        public RLH JB()
        {
            throw new NotSupportedException();
        }


        public RLH JB(string name)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Compares GE ignoring case under the current culture and returns the first match or null.
        /// </summary>
        public RLH UD(string name)
        {

            foreach (RLH item in this)
            {
                if (string.Compare(item.GE, name, true) == 0)
                {
                    return item;
                }
            }

            return null;
        }


        public UDF CurrentInfo
        {
            get { return currentInfo; }
        }

        public VJK OB
        {
            get
            {
                return VJK.YE;
            }
        }


        public RJK SyncState
        {
            get
            {
                return this.syncState;
            }
        }


        internal void SetSyncState(RJK state)
        {
            this.syncState = state;
        }

        #region IAutoUpdateDeviceInfo 成员
        public int SyncVersion
        {
            get
            {
                return this.version;
            }
        }

        #endregion

        #region ISyncPartner 成员

        public SJK PB
        {
            get
            {
                return SJK.Z;
            }
        }



        #endregion

        #region IAutoUpdateDeviceInfo 成员


        void DLH.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        RLH DLH.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion


    }
}
