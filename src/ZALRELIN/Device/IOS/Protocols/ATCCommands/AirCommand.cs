/*
 * Generic XML envelope for a command: Command, Session and a params element of type T, serialized
 * in that order.
 */
using System.Xml.Serialization;
using ZALRELIN.Device.IOS.Protocols.ATCCommands;

namespace ZALRELIN.Device.IOS.Protocols.ATCCommands
{
    [XmlType(AnonymousType = true)]
    internal class AirCommand<T> where T : Params
    {
        [XmlElement("params", Order = 2)]
        public T Params;
        [XmlElement(Order = 0)]
        public string Command;
        [XmlElement(Order = 1)]
        public int Session;
    }
}
