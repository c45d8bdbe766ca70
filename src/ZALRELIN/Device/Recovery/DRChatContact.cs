using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A member of a chat (the sender of a message, the other side of a call) found by the chat
    /// app recovery (<see cref="AppRecover"/>). The recovered items point at it; it lives in
    /// native memory that stays valid until <see cref="AppRecover.Scan{T}"/> returns, so it is
    /// read in the callback.
    /// </summary>
    public struct DRChatContact
    {
        /// <summary>UTF-16 text of the number, zero-terminated; zero when there is none.</summary>
        internal IntPtr number;

        /// <summary>The number (account id) of the member; empty when it is not known.</summary>
        public string Number
        {
            get { return number == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(number); }
        }
    }
}
