/*
 * Wraps one SmsThread record as an IThreadItem, converting its addresses and messages to wrapper
 * objects once, in the constructor. The record is also kept in a list of raw threads exposed
 * inside the assembly.
 */
using System;
using System.Collections.Generic;


namespace ZALRELIN.Device.IOS
{
    public class ThreadItem : IThreadItem
    {
        private SmsThread _IOSThread;
        private List<IPhoneAddress> _addresses;
        private List<ISmsItem> _smsItems;

        private List<SmsThread> _IOSThreads;
        private bool _isExitThread;

        /// <summary>
        /// Starts out holding only the record given to the constructor.
        /// </summary>
        internal List<SmsThread> ThreadList
        {
            get { return _IOSThreads; }
        }

        /// <summary>
        /// isExitThread decides which record field Id returns.
        /// </summary>
        public ThreadItem(SmsThread record,bool isExitThread)
        {
            _isExitThread = isExitThread;
            _IOSThread = record;
            this.convertData();

            _IOSThreads = new List<SmsThread>();
            _IOSThreads.Add(record);
        }

        /// <summary>
        /// A failure is logged and not rethrown, so the lists may be partly filled; if reading the
        /// addresses fails, _smsItems is never assigned and SmsItems returns null.
        /// </summary>
        private void convertData()
        {
            try
            {
                _addresses = new List<IPhoneAddress>();
                foreach (PhoneAddress phoneAddress in _IOSThread.addresses)
                {
                    _addresses.Add(new IOSPhoneAddress(phoneAddress));
                }

                _smsItems = new List<ISmsItem>();
                foreach (SmsItem iosSmsItem in _IOSThread.smsitems)
                {
                    _smsItems.Add(new IOSSmsItem(iosSmsItem));
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "转换SMSItem出错");
            }
        }

        /// <summary>
        /// Returns group_id for threads flagged at construction and chat_id otherwise;
        /// ThreadList.Find matches on this value.
        /// </summary>
        public int Id
        {
            get 
            { 
                if (_isExitThread)
                    return _IOSThread.group_id;
                else
                    return _IOSThread.chat_id; 
            }
        }

        public DateTime LastSmsTime
        {
            get { return _IOSThread.modifytime; }
        }

        public string Threadname
        {
            get { return _IOSThread.threadname ; }
        }

        public MessageType Type
        {
            get { return _IOSThread.service; }
        }

        public List<IPhoneAddress> Addresses
        {
            get { return _addresses; }
        }

        public List<ISmsItem> SmsItems
        {
            get { return _smsItems; }
        }
    }
}
