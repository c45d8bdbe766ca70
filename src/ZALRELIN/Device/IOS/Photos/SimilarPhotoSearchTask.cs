/*
 * Runs GuardAppReady, reports its outcome as the GuardReadyComplete step, then runs
 * SearchSimilarPhotos. Returns true only when the search succeeds.
 */
using System;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Photos
{
    internal class SimilarPhotoSearchTask : SimilarPhotoProtocols
    {
        public SimilarPhotoSearchTask(AMDevice device, PhotoParam param,
            SyncCompletedHandler completed, Object userState)
            : base(device, param, completed, userState)
        {
        }

        protected override bool OnWork(object userState)
        {
            bool ret = false;

            //Guard app first
            AppGuardErrorCode errCode = AppGuardErrorCode.Unknown;

            errCode = GuardAppReady();

            OnStepChanged("GuardReadyComplete", TaskStep.Default, errCode == AppGuardErrorCode.Success ? TaskCompletedStatus.Success : TaskCompletedStatus.Failure);

            // A PhotoAccessDenied result from either call does not end the task. The search is
            // retried, reporting PhotoAccessDenied each time, until it succeeds, fails with
            // another code, or the task is cancelled.
            do
            {
                if (errCode != AppGuardErrorCode.Success && errCode != AppGuardErrorCode.PhotoAccessDenied)
                {
                    break;
                }

                errCode = SearchSimilarPhotos();
                if (errCode == AppGuardErrorCode.PhotoAccessDenied)
                {
                    OnStepChanged("PhotoAccessDenied", TaskStep.Default, TaskCompletedStatus.Failure);
                }
                else if (errCode == AppGuardErrorCode.Success)
                {
                    ret = true;
                    break;
                }
                else
                {
                    break;
                }
            } while (!IsCancelled);

            return ret;
        }

        /// <summary>
        /// Adds nothing to the base cancel. The loop in OnWork stops by checking IsCancelled.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
        }
    }
}
