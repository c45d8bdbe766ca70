using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.FileSystems
{
    /// <summary>
    /// Works out the state of a backup item from the states of its children.
    /// </summary>
    internal static class BackupStates
    {
        /// <summary>
        /// The state all children share, or <paramref name="own"/> when there are none or they
        /// differ. For example, a file whose messages are all Excluded is Excluded.
        /// </summary>
        public static ChangeState Aggregate(ChangeState own, IEnumerable<ChangeState> children)
        {
            bool any = false;
            ChangeState shared = own;
            foreach (ChangeState state in children)
            {
                if (!any)
                {
                    shared = state;
                    any = true;
                }
                else if (state != shared)
                {
                    return own;
                }
            }
            return any ? shared : own;
        }
    }
}
