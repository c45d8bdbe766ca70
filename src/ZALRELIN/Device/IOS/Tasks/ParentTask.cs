using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.Tasks
{
    /// <summary>
    /// A task made of child tasks; its progress is the share of children that have finished.
    /// </summary>
    internal abstract class ParentTask : DeviceTask
    {
        private readonly List<DeviceTask> children = new List<DeviceTask>();
        private int finished;

        protected ParentTask(TaskCallback callback, object data)
            : base(null, null, callback, data)
        {
        }

        /// <summary>
        /// Adds a child; a child already owned by another parent moves here.
        /// </summary>
        public void Add(DeviceTask child)
        {
            if (child == null)
            {
                return;
            }
            lock (children)
            {
                if (!children.Contains(child))
                {
                    children.Add(child);
                    child.Parent = this;
                }
            }
        }

        /// <summary>
        /// A copy of the children in the order they were added.
        /// </summary>
        protected DeviceTask[] Children
        {
            get
            {
                lock (children)
                {
                    return children.ToArray();
                }
            }
        }

        internal void OnChildCompleted(DeviceTask child)
        {
            lock (children)
            {
                finished++;
                if (!IsCompleted && children.Count > 0)
                {
                    Progress = finished * 99 / children.Count;
                }
            }
        }
    }
}
