/*
 * Sends a simulated coordinate to a connected iOS device as an asynchronous task. OnWork opens
 * SimulateLocationService and, only if Start succeeds, builds the whole packet in a memory stream
 * and sends it as one raw packet, returning true. The packet is a 4-byte zero followed by the
 * latitude and the longitude, each as a length-prefixed UTF-8 string. If Start fails, OnWork
 * returns false. The using block disposes the service on both paths.
 */
using System;
using System.IO;
using System.Text;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;


namespace ZALRELIN.Device.IOS.Location
{
    public class LocationTask : ZALRELIN.Device.AsyncTask
    {
        AMDevice device;
        /// <summary>
        /// The coordinates stay as the caller's strings and are sent as text; nothing here parses
        /// or range-checks them.
        /// </summary>
        string longitude;
        string latitude;              
        public LocationTask(AMDevice device, string latitude, string longitude, ZALRELIN.Device.SyncCompletedHandler completed, object userstate) : base(completed, userstate)
        {
            this.device = device;
            this.longitude = longitude;
            this.latitude = latitude;
        }

        /// <summary>
        /// The 4-byte prefix counts UTF-8 bytes, not characters, so "37.5" gives a prefix holding 4
        /// followed by four bytes.
        /// </summary>
        private void WriteData(Stream writer, string pos)
        {
            byte[] encode_value = Encoding.UTF8.GetBytes(pos);
            byte[] len = BEBitConverter.GetBytes((int)(encode_value.Length));

            writer.Write(len, 0, len.Length);
            writer.Write(encode_value, 0, encode_value.Length);
        }

        protected override bool OnWork(object userstate)
        {
            Loger.WriteLine("Start ModifyLocation service", LogLevel.Notice);

            using (SimulateLocationService service = new SimulateLocationService(device))
            {
 
                Loger.WriteLine("ModifyLocation service ok", LogLevel.Notice);  

                if (service.Start())
                {
                    using (MemoryStream stream = new MemoryStream())
                    {                             
                        Loger.WriteLine(string.Format("Coordinate is({0}, {1})", latitude, longitude), LogLevel.Notice);

                        // The packet opens with a 4-byte zero. Zero reads the same in either byte
                        // order. The device reads the latitude first, then the longitude.
                        byte[] value = BitConverter.GetBytes((UInt32)0);
                        stream.Write(value, 0, value.Length);                  
                        WriteData(stream, latitude);
                        WriteData(stream, longitude);                                              
                        service.SendRawPacket(stream.ToArray(), 0);

                    }
                    // True means the packet was handed to the service; no reply is read back.
                    return true; ;


                }

            }
            Loger.WriteLine("End ModifyLocation", LogLevel.Notice);          
            return false;
        }
    }
}
