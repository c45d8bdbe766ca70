/*
 * Clears all bookmarks on the device through one MBF request built from the session's GB, and
 * OnCleared reads the reply to set the cleared flag. The result requires cleared, a true result
 * from UE and the base result together.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Protocols.Data;
using ZALRELIN.Device.IOS;


namespace A
{
    /// <summary>
    /// 清理书签命令。
    /// </summary>
    internal class FKF : NBF
    {
        private XJF book;
        private const string ClearFailedMessage = "Couldn't clear changes on device";

        private bool cleared;
        public FKF(XJF book, SyncCompletedHandler completed, object pra)
            : base(book.PS.VC, completed, pra)
        {
            this.book = book;
        }

        protected override bool I(object pra)
        {
            bool done = false;

            // 书签命令。
            JBF beginCom = this.VF;
            if (beginCom.BB())
            {
                // The KBF is disposed in finally rather than with using, so it is released whether
                // building or running the request throws.
                KBF book = beginCom.GB;
                try
                {
                    RQK arr = book.GB;
                    MBF deleteAll = new MBF(beginCom, arr,
                        this.OnCleared, WZF.I);
                    done = this.UE(deleteAll);
                }
                finally
                {
                    if(book != null)
                        ((IDisposable)book).Dispose();
                }
            }

            return cleared && done != false && base.I(pra);
        }

        private void OnCleared(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.Success)
            {
                VQK query = e.SyncResult as VQK;
                if (query != null)
                {
                     RQK response = query.I;
                     // A reply of at most two elements sets cleared and empties the local list.
                     // For a longer reply, cleared becomes false when element 2 reads "Completed
                     // Successfully" and is left as it was otherwise.
                     if (response.Count > 2)
                     {
                         string fd = response[2].ToString();
                         if (fd.Equals("Completed Successfully"))
                         {
                             this.cleared = false;
                         }
                     }
                     else
                     {
                         this.cleared = true;

                         this.book.SS.ListClear();
                     }
                }
            }
        }
    }
}
