/*
 * Runs one child step of a sync. Run attaches a progress handler, keeps the device only while the
 * base runs with State, and always detaches the handler and releases the source afterwards.
 * CopyStream copies between two streams with a buffer sized from the source's MB value.
 */
namespace A
{
    using F;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using ZALRELIN.Device;

    internal class JMF : IMF
    {
        private ZYJ source;
        private bool ownsSource;
        protected YEB device;
        private string targetPath;

        public JMF(object state, YIH owner, DLK method, ZYJ source, BKK callback, object asyncState, DKK progress, FKK options) : base(state, owner, method, callback, asyncState, progress, options)
        {
            this.source = source;
            this.ownsSource = false;
        }

        protected override void Z(bool disposing)
        {
            base.Z(disposing);
            this.ReleaseSource();
        }

        /// <summary>
        /// Disposes only when ownsSource is set and the source is IDisposable; the constructor sets
        /// ownsSource to false.
        /// </summary>
        protected void ReleaseSource()
        {
            IDisposable disposable = this.source as IDisposable;
            if ((disposable != null) && this.ownsSource)
            {
                disposable.Dispose();
                this.source = null;
            }
        }

        /// <summary>
        /// Returns false without subscribing when QB is already reported. An exception is traced,
        /// passed to UF(false, ...) and turned into false.
        /// </summary>
        internal bool Run(YEB device, ProgressChangedEventHandler progressHandler)
        {
            bool flag;
            if (base.QB)
            {
                return false;
            }
            base.ZE += progressHandler;
            try
            {
                this.device = device;
                flag = base.I(this.State);
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.Message);
                Trace.Write(exception.StackTrace);
                base.UF(false, exception);
                return false;
            }
            finally
            {
                this.device = null;
                base.ZE -= progressHandler;
                this.ReleaseSource();
            }
            return flag;
        }

        /// <summary>
        /// The buffer is 1 MiB by default. When MB is positive, MB/20 is rounded down to a multiple
        /// of 4096, capped at 2 MiB and raised to at least 1 MiB. Example: an MB of 30,000,000
        /// gives 1,500,000, rounded to 1,499,136; an MB of 10,000,000 gives 499,712, raised to
        /// 1,048,576.
        /// </summary>
        protected bool CopyStream(Stream input, Stream output)
        {
            int num = 0x100000;
            long mB = this.source.MB;
            if (mB > 0L)
            {
                num = Math.Max(num, Math.Min(0x200000, (int) (mB / 20L / 0x1000L) * 0x1000));
            }
            RLK asynch = FYJ.I(input, output, num);
            return base.KE(asynch, 1.0);
        }

        public string TargetPath
        {
            get
            {
                return this.targetPath;
            }
            protected set
            {
                this.targetPath = value;
            }
        }

        public ZYJ Source
        {
            get
            {
                return this.source;
            }
        }
    }
}
