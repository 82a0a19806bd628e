using System;

namespace ArcAir.Common
{
    /// <summary>
    /// A template is locked by another session; the message is the machine name in its lock file.
    /// </summary>
    public class DatabaseLockException : Exception
    {
        public DatabaseLockException(string message) : base(message)
        {
        }
    }
}
