using System;

namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// State flags of a photo asset read from the photo database.
    /// </summary>
    [Flags]
    public enum IOSPhotoStates
    {
        None = 0,
        PS_LivePhoto = 0x1,
        PS_HEIFPhoto = 0x2,
        PS_RawPhoto = 0x4,
        PS_Favorites = 0x8,
        /// <summary>
        /// Edited on the device (it has an adjustment under PhotoData/Mutations).
        /// </summary>
        PS_Mutated = 0x10,
        /// <summary>
        /// The photo shown for a burst.
        /// </summary>
        BurstCover = 0x20
    }
}
