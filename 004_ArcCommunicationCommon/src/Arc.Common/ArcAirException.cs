using System;

namespace Arc.Common.Exceptions
{
    /// <summary>
    /// An error the program reports to the user: the message is a resource key of the text to show.
    /// </summary>
    public class ArcAirException : Exception
    {
        public enum ExceptionLevel
        {
            Error,
        }

        public ArcAirException(string messageKey, ExceptionLevel level) : base(messageKey)
        {
            Level = level;
        }

        public ExceptionLevel Level { get; }
    }
}
