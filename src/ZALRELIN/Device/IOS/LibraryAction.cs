namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// What a media library is asked to do as a whole.
    /// </summary>
    internal enum LibraryAction
    {
        /// <summary>Make the library ready for use.</summary>
        Open,
        /// <summary>Read the library from the device.</summary>
        Load,
        /// <summary>Delete everything in the library from the device.</summary>
        Clear
    }
}
