/*
 * Delegate for command execution events, carrying sender and CommadExecuteArgs.
 */
namespace ZALRELIN.Device.IOS
{
	public delegate void CommadExecuteHandler(object sender, CommadExecuteArgs args);
}
