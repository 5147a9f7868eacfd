using System;

namespace LoadResources
{
    /// <summary>
    /// An exception whose message is translated and filled in from its arguments.
    /// </summary>
    public class LException : Exception
    {
        public LException(string format, params object[] args)
            : base(LoadPack.StringFormat(format, args))
        {
        }

        public LException(Exception innerException, string format, params object[] args)
            : base(LoadPack.StringFormat(format, args), innerException)
        {
        }
    }
}
