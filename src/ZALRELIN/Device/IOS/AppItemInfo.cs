using System;
using System.Drawing;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Holds one installed app's details; the constructor gives every string a non-null empty value
    /// so callers can compare or display without null checks.
    /// </summary>
    public class AppItemInfo:IAppItem
    {
        public AppItemInfo()
        {
            this.DisplayName = string.Empty;
            this.Indentifier = string.Empty;
            this.Path = string.Empty;
            this.Type = AppUser.User;
            this.Ignortype = AppIgnoreType.NotIgnore;
            // A default DateTime means the last use time is unknown.
            this.LastUseTime = new DateTime();
            this.AppSize = 0;
            this.DataSize = 0;
            this.Version = string.Empty;
            this.InstallTime = string.Empty;
        }
        public string DisplayName { get; set; }
        public string Indentifier { get; set; }
        public string Path { get; set; }
        public AppUser Type;
        public Bitmap Icon { get; set; }
        public byte[] ImageData { get; set; }
        public AppIgnoreType Ignortype;
        public DateTime LastUseTime { get; set; }
        public long AppSize { get; set; }
        public long DataSize;
        public string Version { get; set; }
        public string InstallTime { get; set; }
    }
}
