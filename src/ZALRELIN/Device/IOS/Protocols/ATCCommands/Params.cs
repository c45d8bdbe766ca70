/*
 * Abstract base for the payloads that AirCommand<T> accepts as T.
 */
namespace ZALRELIN.Device.IOS.Protocols.ATCCommands
{
	internal abstract class Params
	{
		protected Params()
		{
		}
	}
}
