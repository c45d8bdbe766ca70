namespace ZALRELIN.Device
{
    /// <summary>
    /// A connection that can hold back its connection events while a task makes the device
    /// disconnect on purpose (e.g. a reboot), and raise them afterwards.
    /// </summary>
    public interface IDeviceConnectionEventsPreventing
    {
        /// <summary>Holds back the given events until EndPreventEvents.</summary>
        void BeginPreventEvents(PreventingEvents events);

        /// <summary>Ends holding back events; with <paramref name="raiseEvents"/> the held-back state changes are raised.</summary>
        void EndPreventEvents(bool raiseEvents);
    }
}
