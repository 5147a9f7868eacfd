using System;

namespace RepDaemon.Manager
{
    /// <summary>
    /// The manager server refused a request: its HTTP status and the text it answered.
    /// </summary>
    public class ManagerException : Exception
    {
        public int StatusCode { get; }

        public ManagerException(int statusCode, string response)
            : base(string.Format("Le manager a répondu {0} : {1}", statusCode, response))
        {
            StatusCode = statusCode;
        }
    }
}
