/*
 * Allocates a new Metrics array with the requested number of elements.
 */
namespace A
{
    using ZALRELIN.Device.IOS.Protocols.ATCCommands;

    internal sealed class BFV
    {
        internal static Metrics[] I(int length)
        {
            return new Metrics[length];
        }
    }
}
