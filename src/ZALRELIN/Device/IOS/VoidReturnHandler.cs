namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A method without arguments or result, run asynchronously through BeginInvoke.
    /// </summary>
    public delegate void VoidReturnHandler();
}
