/*
 * Adds to HWD a settable state object and a description; DisplayName shows the state, and JMF.Run
 * passes it to the base operation.
 */
namespace A
{
    using System;

    internal class IMF : HWD
    {
        private object state;
        private string description;

        public IMF(object state, XVD owner, DLK method, BKK callback, object asyncState, DKK progress) : base(method, null, callback, asyncState, progress, owner)
        {
            this.state = state;
        }

        public IMF(object state, XVD owner, DLK method, BKK callback, object asyncState, DKK progress, FKK options) : base(method, null, callback, asyncState, progress, options, owner)
        {
            this.state = state;
        }

        /// <summary>
        /// Convert.ToString gives an empty string for a null State and otherwise the object's own
        /// string form.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                return Convert.ToString(this.State);
            }
        }

        public object State
        {
            get
            {
                return this.state;
            }
            set
            {
                this.state = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }
    }
}
