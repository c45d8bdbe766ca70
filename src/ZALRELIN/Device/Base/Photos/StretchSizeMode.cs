namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// How an image is fitted into a target rectangle (see ImageUtils.ImageRectangleFromSizeMode).
    /// </summary>
    public enum StretchSizeMode
    {
        /// <summary>
        /// Fills the target exactly; the aspect ratio is not kept.
        /// </summary>
        stretchToFit,
        /// <summary>
        /// Keeps the aspect ratio and fills the whole target, cutting off what overflows.
        /// </summary>
        cropToFit,
        /// <summary>
        /// Keeps the aspect ratio and fills the target, centred, the overflow cut (as cropToFit).
        /// </summary>
        KeepAspectCrop,
        /// <summary>
        /// Keeps the aspect ratio and fits the whole image inside the target (bars on two sides).
        /// </summary>
        KeepAspectInFill,
        /// <summary>
        /// Keeps the aspect ratio and covers the whole target; the image may overflow it.
        /// </summary>
        KeepAspectOutFill
    }
}
