namespace ZALRELIN.Device.Helpers.IOS
{
    class NSF : ITK
    {
        private NYF device;
        private bool processMedia;
        /// <summary>
        /// Initialize a new <see cref="NSF"/> instance.
        /// </summary>
        /// <param name="device">
        /// The <see cref="NYF"/> instance to send and receive data to/from.
        /// </param>
        /// <param name="handler">
        /// The optional handler
        /// to be invoked when the asynchronous operation has completed.
        /// </param>
        /// <param name="userState">The user-data state for the operation.</param>
        public NSF(NYF device,
            ZALRELIN.Device.SyncCompletedHandler handler, object userState)
            : this(device, false, handler, userState)
        {
        }
        /// <summary>
        /// Initialize a new <see cref="NSF"/> instance.
        /// </summary>
        /// <param name="device">
        /// The <see cref="NYF"/> instance to send and receive data to/from.
        /// </param>
        /// <param name="processMedia">
        /// Whether or not to process the media library afterwards.
        /// </param>
        /// <param name="handler">
        /// The optional handler
        /// to be invoked when the asynchronous operation has completed.
        /// </param>
        /// <param name="userState">The user-data state for the operation.</param>
        public NSF(NYF device, bool processMedia,
            ZALRELIN.Device.SyncCompletedHandler handler, object userState)
            : base(handler, userState)
        {
            this.device = device;
            this.processMedia = processMedia;
        }
        /// <summary>
        /// Wait until the device is no longer busy,
        /// then optionally process the media library.
        /// </summary>
        protected override bool I(object arg)
        {
            bool run = false;
            XYE ios = device.VC;
            object answer = null;
            // Polls every 250 ms until the device is free. It stops early only when cancelled or
            // when the prompt's answer aborts the wait.
            while (!base.RB)
            {
                bool ok = false;
                bool busy = ios.I.Z;
                if (busy)
                {
                    ok = !base.XE(VZF.I(67221), NHK.None,
                        string.Empty, false, ref answer);
                    if (!ok)
                    {
                        base.YE(250);
                        continue;
                    }
                    // The prompt asked to stop waiting, so the media library is not processed.
                    return false;
                }
                else
                {
                    run = true;
                    break;
                }
            }
            // The media library is processed only after the device has become free.
            if (run && processMedia)
            {
                run = base.UE((ITK)new CPF(device, 
                    null, WZF.I));
            }
            return run;
        }
    }
}
