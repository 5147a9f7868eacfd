/*
 * Installs the service to run under the local system account with automatic start, together with
 * an event log, when an installer tool runs this assembly. The constructor first runs
 * InitializeComponent and then replaces the designer's log name, service names and description
 * with values formatted around a fixed name, so the constructor's values are the ones that get
 * installed.
 */
using System.Diagnostics;
using System.Configuration.Install;
using System.ServiceProcess;

namespace AlleTra
{
	[System.ComponentModel.RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
				this.components.Dispose();
			base.Dispose(disposing);
		}

        /// <summary>
        /// Public and static, so other code can change it before an installer is built. The
        /// constructor copies it into the event log installer.
        /// </summary>
        public static string LogName = "Rensaren (Réplication)";
		private ServiceProcessInstaller serviceProcessInstaller;
		private ServiceInstaller serviceInstaller;

		private EventLogInstaller eventLogInstaller;

		public ProjectInstaller()
		{
			InitializeComponent();
			// Replaces the log name set in InitializeComponent. The event source keeps the
			// designer's value.
			eventLogInstaller.Log = LogName;


            serviceInstaller.Description = string.Format("Ce service assure la transmission des données de l'application {0} à travers le réseau et assure ainsi la distribution des informations en temps données à chaud.", "Rensaren");
            serviceInstaller.DisplayName = string.Format("Service de réplication {0}", "Rensaren");
            // Must equal MyService.ServiceName: with "Rensaren" this gives "Service de réplication
            // Rensaren", the name the running service reports.
            serviceInstaller.ServiceName = string.Format("Service de réplication {0}", "Rensaren");

        }
		private System.ComponentModel.Container components;

		private void InitializeComponent()
		{
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            this.eventLogInstaller = new System.Diagnostics.EventLogInstaller();
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.Description = "Ce service assure la transmission des données de l'application à travers le rése" +
    "au et assure ainsi la distribution des informations en temps données à chaud.";
            this.serviceInstaller.DisplayName = "Service de réplication";
            this.serviceInstaller.ServiceName = "Service de réplication";
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // eventLogInstaller
            // 
            this.eventLogInstaller.CategoryCount = 0;
            this.eventLogInstaller.CategoryResourceFile = null;
            this.eventLogInstaller.Log = "Rensaren";
            this.eventLogInstaller.MessageResourceFile = null;
            this.eventLogInstaller.ParameterResourceFile = null;
            this.eventLogInstaller.Source = "Service";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller,
            this.eventLogInstaller});

        }

	}

}
