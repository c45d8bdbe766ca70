/*
 * Single-method contract for anything that can be run through Execute.
 */
namespace ZALRELIN.Device.IOS
{
    public interface ICommand
    {
        void Execute();
    }
}
