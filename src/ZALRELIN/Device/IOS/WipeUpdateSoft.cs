/*
 * Deletes software-update caches and downloads from a jailbroken device through an AFC2
 * file-system session. On a device that is not jailbroken, it only logs an error and reports
 * failure.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace ZALRELIN.Device.IOS
{
    public class WipeUpdateSoft
    {
        private SmartDevice _smartDevice;

        public WipeUpdateSoft(SmartDevice dev)
        {
            this._smartDevice = dev;
        }

        /// <summary>
        /// 开始删除手机系统升级文件
        /// </summary>
        public bool StartDelUpdateSoft()
        {
            bool ret = true;
            if (_smartDevice.Jailbreaked)
            {
                string cachePath = Const.PATH_ERASE_IpsswpCache;
                string updatePath = Const.PATH_ERASE_Update;
                string downloads = Const.PATH_ERASE_WIPEDATA_Downloads;
                SmartFileSystem fs = new SmartFileSystem(this._smartDevice, AFCTYPE.AFC2);
                // The first delete sets the result and the other two are ANDed into it. All three
                // deletes still run, and one failed directory is enough to make the method return
                // false.
                ret = fs.DeleteDirectory(cachePath, false);
                ret &= fs.DeleteDirectory(updatePath, false);
                ret &= fs.DeleteDirectory(downloads, false);
                fs.Dispose();
            }
            else
            {
                Loger.WriteLine("手机未越狱不能删除软件更新缓存",LogerLevel.Error);
                ret = false;
            }
            return ret;
        }
    }
}
