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
        private readonly object sendLock = new object();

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
                return SendMessage(request) && WaitFor(AssetMetricsCommand, task);
            }, null, completed, null);
        }

        /// <summary>
        /// Sends one command with its parameters (none when null) in the current session. Sends
        /// from several threads go out one whole message after the other.
        /// </summary>
        public bool SendCommand(string command, NSDictionary parameters)
        {
            return SendMessage(NewMessage(command, parameters));
        }

        private bool SendMessage(NSDictionary message)
        {
            lock (sendLock)
            {
                return SendBinaryPacket(message);
            }
        }

        /// <summary>
        /// Reads the next message of the device; false when the connection fails. The session
        /// number it carries becomes the session of the next messages sent, and a "Ping" is
        /// answered with "Pong" (it is still handed back). A packet that is no dictionary gives a
        /// null message.
        /// </summary>
        public bool ReceiveMessage(out NSDictionary message)
        {
            message = null;
            NSPropertyList packet;
            if (!ReceiveBinaryPacket(out packet))
            {
                return false;
            }
            message = packet == null ? null : packet.ContentDict;
            if (message == null)
            {
                return true;
            }
            object sessionValue;
            if (message.TryGetValue("Session", out sessionValue) && sessionValue != null)
            {
                session = Convert.ToInt32(sessionValue);
            }
            if (GetCommand(message) == PingCommand)
            {
                SendCommand(PongCommand, null);
            }
            return true;
        }

        /// <summary>The "Command" of a message; null when it has none.</summary>
        public static string GetCommand(NSDictionary message)
        {
            object value;
            return message != null && message.TryGetValue("Command", out value) ? value as string : null;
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
                NSDictionary message;
                if (!ReceiveMessage(out message))
                {
                    return false;
                }
                if (message == null)
                {
                    continue;
                }
                string name = GetCommand(message);
                if (name == PingCommand)
                {
                    continue;
                }
                if (name == command)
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
