namespace ZALRELIN.Device.IOS.Tasks
{
    /// <summary>
    /// Runs its children one after another on one thread and stops at the first that fails; it
    /// succeeds when all of them did.
    /// </summary>
    internal class TaskSequence : ParentTask
    {
        public TaskSequence(TaskCallback callback, object data)
            : base(callback, data)
        {
        }

        protected override bool OnRun(object data)
        {
            foreach (DeviceTask child in Children)
            {
                if (!Invoke(child))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
