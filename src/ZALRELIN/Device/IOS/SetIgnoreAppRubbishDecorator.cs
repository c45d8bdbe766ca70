namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Marks an app's junk files as kept (ignored by the clean-up) or no longer kept, and moves
    /// the size and count of the files that changed out of, or back into, the totals of the
    /// clean-up list. The choice lives in the files' IgnoreType for the clean-up pass of the
    /// device it was made for.
    /// </summary>
    public class SetIgnoreAppRubbishDecorator
    {
        private readonly SmartDevice device;

        public SetIgnoreAppRubbishDecorator(SmartDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// The device whose clean-up pass this applies to.
        /// </summary>
        public SmartDevice Device
        {
            get { return device; }
        }

        /// <summary>
        /// Keeps the files of this kind; false for a missing list or item.
        /// </summary>
        public bool SetIgnoreAppRubbish(AppRubbishList list, AppRubbishItem item, AppRubbishType type)
        {
            if (list == null || item == null)
            {
                return false;
            }

            IgnoreChange change = item.SetListIgnoreType(type, AppIgnoreType.ByApp);
            list.TotalSize -= change.Size;
            list.TotalCount -= change.Count;
            return true;
        }

        /// <summary>
        /// Lets the clean-up take the files of this kind again; false for a missing list or item.
        /// </summary>
        public bool CancelIgnoreAppRubbish(AppRubbishList list, AppRubbishItem item, AppRubbishType type)
        {
            if (list == null || item == null)
            {
                return false;
            }

            IgnoreChange change = item.SetListIgnoreType(type, AppIgnoreType.NotIgnore);
            list.TotalSize += change.Size;
            list.TotalCount += change.Count;
            return true;
        }
    }
}
