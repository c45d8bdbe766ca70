namespace ZALRELIN.Device
{
    /// <summary>
    /// A connected phone and the managers of its data.
    /// </summary>
    public interface IMobileDevice
    {
        IDeviceInfo DeviceInfo { get; }

        IDeviceSettings Settings { get; }

        IDataStatistics Statistics { get; }

        IFileManager FileManager { get; }

        IContactManager ContactManager { get; }

        ISmsManager SmsManager { get; }

        IPhotoManager PhotoManager { get; }
    }
}
