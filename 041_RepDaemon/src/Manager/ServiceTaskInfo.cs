using System.Collections.Generic;

namespace RepDaemon.Manager
{
    /// <summary>
    /// A task the manager plans for a service: its name (Task: the method ManagerLink.Task&lt;name&gt;
    /// runs it), its arguments, its status.
    /// </summary>
    public class ServiceTaskInfo
    {
        public long Id { get; set; }

        public string Task { get; set; }

        public IDictionary<string, string> Args { get; set; } = new Dictionary<string, string>();

        public ServiceTaskStatus Status { get; set; }

        /// <summary>
        /// What the service reported (the error of a task that failed).
        /// </summary>
        public string Message { get; set; }
    }
}
