using System;
using System.Drawing;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Details of one installed app as a clean-up pass shows them.
    /// </summary>
    public interface IAppItem
    {
        string DisplayName { get; set; }

        /// <summary>
        /// The bundle identifier.
        /// </summary>
        string Indentifier { get; set; }

        string Path { get; set; }

        Bitmap Icon { get; set; }

        byte[] ImageData { get; set; }

        DateTime LastUseTime { get; set; }

        long AppSize { get; set; }

        string Version { get; set; }

        string InstallTime { get; set; }
    }
}
