/*
 * Deletes camera-roll photos through the guard app on the device. It first readies and connects
 * the app, then asks the app to delete the queued photos, and it retries while photo access is
 * denied and the task is not cancelled.
 */
using System.Collections.Generic;

using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Photos
{
    class CameraDeleteTask : DeleteCameraProtocols
    {
        public CameraDeleteTask(AMDevice device, ICollection<DeleteCameraPhotoTask> tasks, SyncCompletedHandler completed, object userState)
            : base(device, tasks, completed, userState)
        {
        }

        protected override bool OnWork(object userState)
        {
            bool result = false;

            AppGuardErrorCode reasult = AppGuardErrorCode.Props_ServerError;
            //应用相关准备工作
            reasult = GuardAppReady();
            // The readiness outcome is reported as a step before any delete is tried, so listeners
            // see it even when the loop exits at once.
            OnStepChanged("GuardReadyComplete", TaskStep.Unknow, reasult == AppGuardErrorCode.Success ? TaskCompletedStatus.Completed : TaskCompletedStatus.Error);
            do
            {
                // A photo-access denial from readiness still lets the delete be attempted.
                if (reasult != AppGuardErrorCode.Success && reasult != AppGuardErrorCode.Error_IniyialPhotoDenined)
                {
                    break;
                }

                reasult = DeleteCameraPhotos();

                // On a denial the delete call repeats with no pause until another code ends the
                // loop or the task is cancelled.
                if(reasult == AppGuardErrorCode.Error_IniyialPhotoDenined)
                {
                    OnStepChanged("PhotoAccessDenied", TaskStep.Unknow, TaskCompletedStatus.Error);
                }
                else if(reasult == AppGuardErrorCode.Success)
                {
                    result = true;
                    break;
                }
                else
                {
                    break;
                }
            } while (!IsCancelled);

            return result;
        }

        public override void Cancel()
        {
            base.Cancel();
        }

    }
}
