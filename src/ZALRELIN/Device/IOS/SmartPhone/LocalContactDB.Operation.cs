/*
 * Defines the change states a cached record moves through, from PreAdd and NewAdd for new records
 * to Modify, Delete and UnChanged. It also pairs a changed entity with the progress object that
 * receives its sync result. LocalContactDB keeps at most one Operation per entity until
 * PerformSync sends them.
 */
using System;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        #region ItemState enum
        public enum ItemState
        {
            PreAdd = 0,
            NewAdd = 1,
            Delete = 2,
            Modify = 3,
            UnChanged = 4,
        }
        #endregion

        public class Operation
        {
			 IProgress progress;
			 AbstractEntity entity;

            public Operation(IProgress progress, AbstractEntity entity)
            {
                this.progress = progress;
                this.entity = entity;
            }

            public IProgress Progress
            {
                get { return this.progress; }
            }

            public AbstractEntity Entity
            {
                get { return this.entity; }
            }
        }
    }
}
