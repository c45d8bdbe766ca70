/*
 * Pairs a path string with a hash byte array; the path starts empty and the hash starts null.
 */
namespace ZALRELIN.Device.IOS
{
    public class DelMbdbNode
    {
        public string DelNodePath;

        public byte[] NodeHash;

        public DelMbdbNode()
        {
            this.DelNodePath = string.Empty;
            this.NodeHash = null;
        }
    }
}
