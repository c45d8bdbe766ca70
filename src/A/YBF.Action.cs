/*
 * A base class for commands that work on a local copy of the device calendar database. Each
 * instance computes the copy's path from the owner's device when it is constructed, so
 * Owner.Device.PC must already be set at that point.
 */
using System.IO;
using ZALRELIN.Data;
using ZALRELIN.Device.IOS.AFC;
using ZALRELIN.Device.IOS.Database;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.RemoteTool;



namespace A
{
    internal abstract class YBF : RLK
    {
        public const string DatabaseFileName = "Calendar.sqlitedb";
        private OBF owner;
        private string databasePath;

        public YBF(OBF owner, BKK callBack, object tag)
            : base(callBack, tag)
        {
            this.owner = owner;
            this.databasePath = YBF.UF(this.owner.Device.PC);
        }

        public OBF Owner
        {
            get { return this.owner; }
        }

        /// <summary>
        /// Chains three YTK.I calls, starting from BKF.I and the device's I, and adds a string
        /// table entry at each step.
        /// </summary>
        public static string UF(YEB device)
        {
            string path = YTK.I(BKF.I, device.I, XNF.I(4581));
            string text = YTK.I(path, XNF.I(4608));
            string text2 = YTK.I(text, XNF.I(4625));
            return text2;
        }

        public string DatabasePath
        {
            get { return this.databasePath; }
        }

        /// <summary>
        /// Returns the full path of the folder that holds the database file.
        /// </summary>
        public string VF
        {
            get
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(this.databasePath);
                return directoryInfo.Parent.FullName;
            }
        }
    }
}
