namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// An object whose version number changes each time its content is replaced, so readers can
    /// tell that they hold an old view.
    /// </summary>
    internal interface IVersioned
    {
        int Version { get; }

        /// <summary>
        /// Moves the version on by one.
        /// </summary>
        void UpdateVersion();
    }
}
