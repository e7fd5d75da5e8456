using System;
using System.IO.Pipes;



namespace NamedPipesInterop
{
    #region Exceptions

    /// <summary>
    /// Classe PipeServerException che eredita dalla classe PipeInteropException: identifica le eccezioni del server pipe
    /// </summary>
    [Serializable]
    public sealed class PipeServerException : PipeInteropException
    {
        /// <summary>
        /// The base message joins both parts, while the new Message hides Exception.Message with
        /// the raw text alone. For example, ("IOError", "timeout") reads "IOError: timeout" through
        /// an Exception reference and "timeout" through this type.
        /// </summary>
        public PipeServerException(string exceptionName, string message)
            : base(string.Format("{0}: {1}", exceptionName, message))
        {
            this.ExceptionName = exceptionName;
            this.Message = message;
        }
        public string ExceptionName { get; set; }
        public new string Message { get; set; }
    }


    /// <summary>
    /// Classe PipeServerBrokenPipeException che eredita dalla classe PipeInteropException: identifica le eccezioni di pipe rotta del server pipe
    /// </summary>
    [Serializable]
    public sealed class PipeServerBrokenPipeException : PipeInteropException
    {
        /// <summary>
        /// Carries only the fixed text; no name or detail is kept.
        /// </summary>
        public PipeServerBrokenPipeException()
            : base("Pipe is broken")
        {

        }
    }
    #endregion
}
