using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What may be done with a favourite (smart or user) album.
    /// </summary>
    [Flags]
    public enum FavoriteAttributes
    {
        None = 0,
        /// <summary>
        /// Shown to the user.
        /// </summary>
        Visible = 0x1,
        /// <summary>
        /// An album of the user that the host syncs (made on the computer).
        /// </summary>
        Users = 0x2,
        /// <summary>
        /// The album itself may be deleted.
        /// </summary>
        Removeable = 0x4,
        /// <summary>
        /// Its items may be added or removed.
        /// </summary>
        FolderEditable = 0x8
    }
}
