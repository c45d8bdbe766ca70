namespace A
{
     sealed class XTV
    {
        /// <summary>
        /// Hard cast; a non-CalendarRecord argument throws instead of returning null.
        /// </summary>
        internal static global::ZALRELIN.Device.IOS.Calendars.CalendarRecord I(object I)
        {
            return (global::ZALRELIN.Device.IOS.Calendars.CalendarRecord)I;
        }
    }
}
