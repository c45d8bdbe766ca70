/*
 * Uploads camera photos through the guard app once the app is readied and connected, and reports
 * each phase as a step.
 */
using System.Collections.Generic;

using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Photos
{
    class CameraSyncTask : CameraAppProtocols
    {
        public CameraSyncTask(AMDevice device, ICollection<TransactionTask> tasks, PhotoManager manager, SyncCompletedHandler completed, object userState)
            : base(manager, device, tasks, completed, userState)
        {
        }

        protected override bool OnWork(object workUserState)
        {
            // The result starts as true, so a failed readiness step alone does not make OnWork
            // return false; only the upload result can.
            bool result = true;

            AppGuardErrorCode reasult = AppGuardErrorCode.Props_ServerError;
            //应用相关准备工作
            reasult = GuardAppReady();
            OnStepChanged("GuardReadyComplete", TaskStep.Unknow, reasult == AppGuardErrorCode.Success ? TaskCompletedStatus.Completed : TaskCompletedStatus.Error);
            if (reasult == AppGuardErrorCode.Success)
            {
                // Runs only when readiness succeeded, and the upload's own boolean becomes the
                // task result.
                result = UploadCameraPhotos();
                OnStepChanged("UploadCameraPhotos", TaskStep.Unknow, 0.8, 0, reasult == AppGuardErrorCode.Success ? TaskCompletedStatus.Completed : TaskCompletedStatus.Error);
            }
            return result;
        }
    }
}
