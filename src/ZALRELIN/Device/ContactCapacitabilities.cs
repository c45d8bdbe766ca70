using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What a device's contact manager can do.
    /// </summary>
    [Flags]
    public enum ContactCapacitabilities
    {
        MultipleAccounts = 1,
        Groups = 2,
        InacuateAccount = 4,
        CanSaveAsVCard = 8,
    }
}
