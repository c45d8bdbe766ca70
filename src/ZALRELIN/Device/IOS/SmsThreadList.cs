/*
 * Holds the SMS threads of one SMSManager, supplies the tasks that load them or their statistics,
 * and adds new threads whose ids come from the manager's maxThreadId counter. The explicit
 * interface members forward to the typed methods, so the list serves both the SMS and the generic
 * message interfaces.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.SMS;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    internal class SmsThreadList : BaseSmsThreadList<SmsThread, ISmsThread>, ISmsThreadList, IMsgThreadList, IMobileList<IMsgThread>
    {
        private SMSManager owner;

        internal SmsThreadList(SMSManager owner)
        {
            this.owner = owner;
        }

        public override ZALRELIN.Device.AsyncTask GetLoadTask(ZALRELIN.Device.MobileResLoadWay loadWay, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // The load way is passed on to the task; the statistics task below always uses
            // SyncLoadKind.Touched.
            return new LoadSMSThreadListTask(this, loadWay, completed, userState);
        }

        public override ZALRELIN.Device.AsyncTask GetLoadStatTask(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            return new LoadSMSStatTask(this, SyncLoadKind.Touched, completed, userState);
        }

        /// <summary>
        /// 添加一个新的短信会话
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ZALRELIN.Device.ISmsThread Add(int id)
        {
            // A thread added this way starts with no numbers and the current local time as its
            // last time.
            return this.Add(id, new string[] { }, DateTime.Now);
        }

        /// <summary>
        /// 添加一个新的短信会话
        /// </summary>
        /// <param name="numbers"></param>
        /// <returns></returns>
        public ZALRELIN.Device.IMsgThread Add(string[] numbers, DateTime lastTime)
        {
            return this.Add(0, numbers, lastTime);
        }

        #region ISmsThreadList Members

        ISmsThread ISmsThreadList.Add(int id, string[] numbers, DateTime lastTime)
        {
            return this.Add(id, numbers, lastTime);
        }

        /// <summary>
        /// The thread's Id comes from pre-incrementing the manager's maxThreadId, e.g. 12 becomes
        /// 13 and the thread gets 13. The numbers go into its record, and the thread is appended
        /// with ListAdd.
        /// </summary>
        public SmsThread Add(int id, string[] numbers, DateTime lastTime)
        {
            SmsThread thread = new SmsThread(this.owner);
            thread.Id = ++this.owner.maxThreadId;
            thread.Record.numberInfos.Add(numbers);
            thread.Time = lastTime;
            this.ListAdd(thread);
            return thread;
        }

        public SMSManager Owner
        {
            get
            {
                return this.owner;
            }
        }
        #endregion

        #region IMobileListSync 成员

        public override MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.WriteSync | MobileSyncMethods.ReadSync | MobileSyncMethods.WayReadSync; }
        }
        #endregion


        ZALRELIN.Device.ISmsThread ZALRELIN.Device.ISmsThreadList.Find(int id)
        {
            return this.Find(id);
        }

        ZALRELIN.Device.ISmsThread ZALRELIN.Device.ISmsThreadList.Find(string[] numbers)
        {
            return this.Find(numbers);
        }

        ZALRELIN.Device.IMsgThread ZALRELIN.Device.IMsgThreadList.Find(string[] numbers)
        {
            return this.Find(numbers);
        }

        bool IMobileList<ZALRELIN.Device.IMsgThread>.Remove(ZALRELIN.Device.IMsgThread item)
        {
            return this.Remove(item);
        }

        ZALRELIN.Device.IMsgThread IMobileList<ZALRELIN.Device.IMsgThread>.this[int index]
        {
            get { return (ZALRELIN.Device.IMsgThread)this[index]; }
        }
    }
}
