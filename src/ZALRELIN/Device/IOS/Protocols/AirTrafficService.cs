using System;

using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The device's AirTraffic (ATC) service. Messages both ways are dictionaries with a
    /// "Command" name, a "params" dictionary (the key AirCommand reads) and a "Session" number, sent as binary plist packets.
    /// A request started here reads the device's messages until its answer arrives and hands the
    /// answer to the event for that command.
    /// </summary>
    public class AirTrafficService : Service
    {
        public const string ServiceName = "com.apple.atc";

        public const string AssetMetricsRequestCommand = "RequestAssetMetrics";
        public const string AssetMetricsCommand = "AssetMetrics";
        public const string PingCommand = "Ping";
        public const string PongCommand = "Pong";

        /// <summary>
        /// Receives one message of the device: its command name and the whole message.
        /// </summary>
        public delegate void CommandResponseHandler(string command, NSDictionary plist);

        /// <summary>Raised with the device's "AssetMetrics" answer.</summary>
        public event CommandResponseHandler AssetMetrics;

        private int session;

        public AirTrafficService(AMDevice device)
            : base(device, ServiceName)
        {
        }

        /// <summary>
        /// Asks the device how many items and bytes each kind of asset holds. The returned task
        /// sends the request and completes successfully once the "AssetMetrics" answer has been
        /// handed to <see cref="AssetMetrics"/>; it fails when the connection ends first. It is
        /// started by whoever waits for it.
        /// </summary>
        /// <param name="dataclasses">The data classes to measure; null for all.</param>
        /// <param name="completed">Called when the task completes; may be null.</param>
        public AsyncTask SendAssetMetricsRequest(string[] dataclasses, SyncCompletedHandler completed)
        {
            NSDictionary parameters = new NSDictionary();
            if (dataclasses != null)
            {
                parameters.Add("Dataclasses", new NSArray(dataclasses));
            }
            NSDictionary request = NewMessage(AssetMetricsRequestCommand, parameters);
            return new AsyncTask("AssetMetrics", delegate (AsyncTask task, object state)
            {
                return SendBinaryPacket(request) && WaitFor(AssetMetricsCommand, task);
            }, null, completed, null);
        }

        private NSDictionary NewMessage(string command, NSDictionary parameters)
        {
            NSDictionary message = new NSDictionary();
            message.Add("Command", command);
            message.Add("params", parameters ?? new NSDictionary());
            message.Add("Session", session);
            return message;
        }

        /// <summary>
        /// Reads messages until one named <paramref name="command"/> arrives (true), the task is
        /// cancelled or the connection fails (false). A "Ping" is answered with "Pong" on the way.
        /// </summary>
        private bool WaitFor(string command, AsyncTask task)
        {
            while (!task.IsCancelled)
            {
                NSPropertyList packet;
                if (!ReceiveBinaryPacket(out packet))
                {
                    return false;
                }
                NSDictionary message = packet.ContentDict;
                if (message == null)
                {
                    continue;
                }
                object value;
                string name = message.TryGetValue("Command", out value) ? value as string : null;
                object sessionValue;
                if (message.TryGetValue("Session", out sessionValue) && sessionValue != null)
                {
                    session = Convert.ToInt32(sessionValue);
                }
                if (name == PingCommand)
                {
                    SendBinaryPacket(NewMessage(PongCommand, null));
                }
                else if (name == command)
                {
                    OnCommand(name, message);
                    return true;
                }
                else
                {
                    Loger.WriteLine(string.Format("AirTrafficService ignores {0}", name), LogLevel.Debug);
                }
            }
            return false;
        }

        private void OnCommand(string command, NSDictionary message)
        {
            if (command == AssetMetricsCommand)
            {
                CommandResponseHandler handler = AssetMetrics;
                if (handler != null)
                {
                    handler(command, message);
                }
            }
        }
    }
}
