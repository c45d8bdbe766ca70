/*
 * Adds an index object Id and a SavePersId string to the KKQ transfer job. The two constructors
 * differ only in whether a wifi connection is forwarded to the base class, and both pass null as
 * the base's second argument.
 */
using System;
using DeviceConnection.Wifi;

namespace A
{
    /// <summary>
    /// 檔案異動歷程資料寫入器。
    /// </summary>
    internal class RMV : KKQ
    {


        #region 變數宣告

        /// <summary>
        /// 媒體項目的索引物件。
        /// </summary>
        private Object _Id;

        #endregion

        #region 建構函式

        /// <summary>
        /// 初始化 RMV 類別的新執行個體的預設建構函式
        /// </summary>
        public RMV(Object objIndex, IKQ fileTransferService, OMN item, ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate, ZALRELIN.Device.SyncItemCompletedHandler syncItemHandle)
            : base(item, null, syncHandle, userstate, syncItemHandle, fileTransferService)
        {
            _Id = objIndex;
        }

        public RMV(Object objIndex, IKQ fileTransferService, OMN item, ZALRELIN.Device.SyncCompletedHandler syncHandle, object userstate, ZALRELIN.Device.SyncItemCompletedHandler syncItemHandle, SRN wifiConection)
            : base(item, null, syncHandle, userstate, syncItemHandle, wifiConection, fileTransferService)
        {
            _Id = objIndex;
        }
        #endregion

        #region 屬性

        public virtual string IndexString
        {
            // Convert.ToString turns a null Id into an empty string instead of throwing.
            get { return System.Convert.ToString(this.Id); }
        }
        /// <summary>
        /// 標示媒體項目來源代碼。
        /// </summary>
        public Object Id
        {
            get { return _Id; }
            set { _Id = value; }
        }


        private string savePerId ;
        public string SavePersId
        {
            get { return savePerId; }
            set { savePerId= value; }
        }

        #endregion        
    }
}
