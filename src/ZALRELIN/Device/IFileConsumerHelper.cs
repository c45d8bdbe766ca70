using System.IO;

namespace ZALRELIN.Device
{
    public static class IFileConsumerHelper
    {
        /// <summary>
        /// Creates the file with no special options and gives a stream to write its content.
        /// </summary>
        public static Stream Create(this IFileConsumer consumer)
        {
            return consumer.Create(FileOptions.None);
        }
    }
}
