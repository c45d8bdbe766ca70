namespace ZALRELIN.Device
{
    /// <summary>
    /// Tests on MobileResLoadWay flags; usable as extension methods.
    /// </summary>
    public static class MobileResLoadWayHelper
    {
        /// <summary>
        /// True when every flag of <paramref name="flag"/> is set in <paramref name="way"/>.
        /// </summary>
        public static bool IsInclude(this MobileResLoadWay way, MobileResLoadWay flag)
        {
            return (way & flag) == flag;
        }

        /// <summary>
        /// True when <paramref name="way"/> is not specified (any source will do) or includes
        /// <paramref name="flag"/>.
        /// </summary>
        public static bool IsUnknownOrInclude(this MobileResLoadWay way, MobileResLoadWay flag)
        {
            return way == MobileResLoadWay.Unknown || IsInclude(way, flag);
        }
    }
}
