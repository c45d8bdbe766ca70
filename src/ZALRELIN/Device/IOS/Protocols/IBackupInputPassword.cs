/*
 * Declares an asynchronous task that can take a backup password or a cancel from the user.
 */
using System;

namespace ZALRELIN.Device.IOS.Protocols
{
    public interface IBackupInputPassword : IAsyncTask
    {
        void InputPassword(String password);
        void UserCancel();
    }


}
