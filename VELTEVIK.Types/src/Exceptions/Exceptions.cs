using System;

namespace VELTEVIK.Types.Exceptions
{
	/// <summary>
	/// Message is German for "connection failed"; the overloads with a connection add its ToString
	/// in quotes.
	/// </summary>
	[Serializable]
	public class ConnectionFailed : Exception
	{
		public ConnectionFailed() : base("Verbindung fehlgeschlagen")
		{ }

		public ConnectionFailed(Exception innerException) : base("Verbindung fehlgeschlagen", innerException)
		{ }

		/// <summary>
		/// A null connection throws NullReferenceException while building the message, before this
		/// exception exists.
		/// </summary>
		public ConnectionFailed(ConnectionBase connection) : base("Verbindung zu '" + connection.ToString() + "' fehlgeschlagen")
		{ }

		public ConnectionFailed(ConnectionBase connection, Exception innerException) : base("Verbindung zu '" + connection.ToString() + "' fehlgeschlagen", innerException)
		{ }
	}

	/// <summary>
	/// Carries no message; the type alone signals the missing object.
	/// </summary>
	public class ObjectNotFound : Exception
	{ }

    /// <summary>
    /// The VeltevikOperation exceptions signal outcomes of an operation through their type, so callers
    /// can tell them apart by catching each one separately.
    /// </summary>
    public class VeltevikOperationAmbiguousLinkTypeException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VeltevikOperationAmbiguousLinkTypeException() {}		

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Optional message</param>
        public VeltevikOperationAmbiguousLinkTypeException(string message) :
            base(message){}
    }

    public class VeltevikOperationCanceledException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VeltevikOperationCanceledException() {}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Optional message</param>
        public VeltevikOperationCanceledException(string message) :
            base(message) { }

    }

    /// <summary>
    /// The type alone signals that the operation should be repeated.
    /// </summary>
    public class VeltevikOperationRepeatException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VeltevikOperationRepeatException() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Optional message</param>
        public VeltevikOperationRepeatException(string message) :
            base(message) { }
    }

    /// <summary>
    /// The type alone signals that the operation's work should be rolled back.
    /// </summary>
    public class VeltevikOperationRollbackException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VeltevikOperationRollbackException() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Optional message</param>
        public VeltevikOperationRollbackException(string message) :
            base(message) { }
    }

    /// <summary>
    /// The type alone signals that the operation was skipped.
    /// </summary>
    public class VeltevikOperationSkippedException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VeltevikOperationSkippedException() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Optional message</param>
        public VeltevikOperationSkippedException(string message) :
            base(message) {}
    }
}
