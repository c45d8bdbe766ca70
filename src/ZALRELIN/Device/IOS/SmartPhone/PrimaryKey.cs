/*
 * Plain holder of an int id, a name, and two int fields, super and max.
 */
using ZALRELIN.Device.IOS.COM;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public class PrimaryKey
    {
        public int id;
        public string name;
        public int super;
        public int max;
    }
}
