using System.Runtime.Remoting;

namespace Syromex.Remoting
{
    /// <summary>
    /// Tells objects reached through .NET remoting from local ones.
    /// </summary>
    public static class RemotingHelper
    {
        /// <summary>Whether the object is a proxy of an object in another application domain or process.</summary>
        public static bool IsRemotingObject(object obj)
        {
            return obj != null && RemotingServices.IsTransparentProxy(obj);
        }
    }
}
