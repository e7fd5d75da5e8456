using System;

namespace NamedPipesInterop
{
    /// <summary>
    /// Base of the pipe exceptions in PipeServerExceptions.cs.
    /// </summary>
    [Serializable]
    public class PipeInteropException : Exception
    {
        public PipeInteropException(string message)
            : base(message)
        {
        }
    }
}
