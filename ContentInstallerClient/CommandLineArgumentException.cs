using System;
using System.Runtime.Serialization;

namespace ContentInstallerClient
{
    /// <summary>
    /// Exception when a command line argument
    /// is not specified.
    /// </summary>
    public class CommandLineArgumentException : Exception
    {
        #region Constructors (4) 

        /// <summary>
        /// Initializes a new instance of the CommandLineArgumentException class.
        /// </summary>
        public CommandLineArgumentException()
        { }

        /// <summary>
        /// Initializes a new instance of the CommandLineArgumentException class
        /// with the specified message.
        /// </summary>
        public CommandLineArgumentException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the CommandLineArgumentException class
        /// with the specified message and inner exception.
        /// </summary>
        public CommandLineArgumentException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the CommandLineArgumentException class.
        /// </summary>
        /// <param name="info">Object that contains the information about this exception.</param>
        /// <param name="context">Object describing the context (source or destination) of the serialized stream.</param>
        protected CommandLineArgumentException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }
        #endregion Constructors 
    }
}
