namespace A
{
     sealed class KHV
    {
        /// <summary>
        /// A static delegate; any subscriber it holds stays alive while assigned.
        /// </summary>
        internal static global::ZALRELIN.Device.SyncCompletedHandler I;
    }
}
