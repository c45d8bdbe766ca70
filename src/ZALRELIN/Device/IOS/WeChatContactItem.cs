/*
 * Represents one WeChat contact as a data item whose properties read and write fields of its
 * record directly. It keeps the manager it came from, so that a save can be queued on that
 * manager's transaction. Saving produces a DummyAsyncTask built with true rather than a task that
 * works on the record, and queues it for delayed commit. Assign copies the contact fields from any
 * other IWeChatContactItem.
 */
using System;


namespace ZALRELIN.Device.IOS
{
    internal class WeChatContactItem : DataItem<Base.BaseWeChatContactRecord>,
        IWeChatContactItem
    {
        private WeChatManager wechatManager;
        #region Constructors

        internal WeChatContactItem(WeChatManager manager)
        {
            wechatManager = manager;
        }

        internal WeChatContactItem(WeChatManager manager, Base.BaseWeChatContactRecord record)
            : base(record)
        {
            wechatManager = manager;
        }

        /// <summary>
        /// Values are set through the properties, so they land in the Record created by the base
        /// default construction.
        /// </summary>
        internal WeChatContactItem(WeChatManager manager, string wechatid, string userName, WechatContactType type, int flag, string encodename)
            : this(manager)
        {
            WeChatId = wechatid;
            UserName = userName;
            Type = type;
            CertificationFlag = flag;
            EncodeUserName = encodename;
        }

        #endregion

        #region IWeChatContactItem Members

        public void Assign(object source)
        {
            // A source that does not implement IWeChatContactItem is ignored without error. Id and
            // Account are not copied. HeadImages copies the array reference, so both items then
            // share one array.
            IWeChatContactItem src = source as IWeChatContactItem;
            if (src != null)
            {
                this.WeChatId = src.WeChatId;
                this.UserName = src.UserName;
                this.Type = src.Type;
                this.CertificationFlag = src.CertificationFlag;
                this.EncodeUserName = src.EncodeUserName;
                this.HeadImages = src.HeadImages;
                this.Alias = src.Alias;
                this.Description = src.Description;

            }
        }
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            // The task waits in the manager's transaction until a commit runs it.
            wechatManager.AddTaskDelayCommit(task);
            return task;
        }
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
           // Returned unstarted so that Save can queue it.
           return new DummyAsyncTask(true, completed, userState);
        }
        #endregion

        #region IWeChatContactItem 成员

        public int Id
        {
            get
            {
                return Record.id;
            }
            set
            {
                Record.id = value;
            }
        }

        /// <summary>
        /// Account maps to the record's name field, which is separate from both UserName (username)
        /// and WeChatId (wechatid).
        /// </summary>
        public string Account
        {
            get
            {
                return Record.name;
            }
            set
            {
                Record.name = value;
            }
        }

        public string Alias
        {
            get
            {
                return Record.alias;
            }
            set
            {
                Record.alias = value;
            }
        }

        public string Description
        {
            get
            {
                return Record.description;
            }
            set
            {
                Record.description = value;
            }
        }

        public WechatContactType Type
        {
            get
            {
                return Record.type;
            }
            set
            {
                Record.type = value;
            }
        }

        public string[] HeadImages
        {
            get
            {
                return Record.headimages;
            }
            set
            {
                Record.headimages = value;
            }
        }
        #endregion

        #region IWeChatContactItem 成员


        public string WeChatId
        {
            get
            {
                return Record.wechatid;
            }
            set
            {
                Record.wechatid = value;
            }
        }

        public string UserName
        {
            get
            {
                return Record.username;
            }
            set
            {
                Record.username = value;
            }
        }

        /// <summary>
        /// Kept as the raw int passed as flag to the constructor; nothing here interprets its
        /// values.
        /// </summary>
        public int CertificationFlag
        {
            get
            {
                return Record.flag;
            }
            set
            {
                Record.flag = value;
            }
        }

        /// <summary>
        /// Backed by encodename, which is set from the encodename constructor argument and copied
        /// by Assign.
        /// </summary>
        public string EncodeUserName
        {
            get
            {
                return Record.encodename;
            }
            set
            {
                Record.encodename = value;
            }
        }

        #endregion
    }
}
