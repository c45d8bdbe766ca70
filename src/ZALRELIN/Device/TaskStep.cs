namespace ZALRELIN.Device
{
    /// <summary>
    /// The kind of step a task reports when it runs a sub-task or changes step; 0 is "no
    /// particular step" (the callers pass TaskStep.None and default(TaskStep)).
    /// </summary>
    public enum TaskStep
    {
        None = 0,
        Undefined = None,
        Unknow = None,
        Default = None,
        Normal = 1,
        Begin = 2,
        BeginExecute = 3,
        Start = 4,
        OpenDevice = 5,
        GetDeviceInfo = 6,
        DevicePath = 7,
        Download = 8,
        Fetch = 9,
        Get = 10,
        ReadFile = 11,
        Progress = 12,
        Working = 13,
        FinalTask = 14,
    }
}
