namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Where an object of a device media library stands against the device's copy.
    /// </summary>
    internal enum ObjectState
    {
        /// <summary>Same as on the device.</summary>
        Unchanged,
        /// <summary>New here, not yet written to the device.</summary>
        Added,
        /// <summary>Changed here, not yet written to the device.</summary>
        Modified,
        /// <summary>Marked for deletion from the device.</summary>
        Deleted,
        /// <summary>No longer part of any library.</summary>
        Detached
    }
}
