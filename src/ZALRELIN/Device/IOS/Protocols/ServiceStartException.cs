#region Imports


#endregion

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The exception that is thrown when a service can not be started by the apple mobile device protocol.
    /// </summary>
    public sealed class ServiceStartException : MobileException
    {
        #region #Fields

        /// <summary>
        /// The failing service's name is stored separately so callers need not parse it from the
        /// message, which carries the decimal error code.
        /// </summary>
        private string serviceName;

        #endregion

        #region #Constructors (1)

        /// <summary>
        /// Initializes a new instance of the ServiceStartException class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        internal ServiceStartException(string message, string serviceName)
            : base(message)
        {
            this.serviceName = serviceName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the service name of the service connect failure.
        /// </summary>
        public string ServiceName
        {
            get { return serviceName; }
        }

        #endregion
    }
}
