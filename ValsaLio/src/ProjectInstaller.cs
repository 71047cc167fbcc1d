/*
 * Registers the Windows service ValsaLio to run as LocalSystem with automatic start, and tries to
 * start it as soon as installation finishes. The constructor builds the process and service
 * installers in InitializeComponent and adds them to Installers, so base.Install has them to run.
 * Install then starts the service, and if that fails it logs an error instead of failing the
 * install.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;

namespace ValsaLio
{
    [RunInstallerAttribute(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        private System.ComponentModel.IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            // Must run first: it registers the service, so the controller below can find it by
            // name.
            base.Install(stateSaver);
            // The name must match the ServiceName set in InitializeComponent.
            ServiceController sc = new System.ServiceProcess.ServiceController("ValsaLio");

            try
            {
                sc.Start();
            }
            catch (Exception ex)
            {
                /* Log error to Event Viewer */
                string logSource = "ValsaLio Installer";
                string logType = "Application";

                // Creates the source in the Application log on the first failed start; later
                // failures reuse it.
                if (!EventLog.SourceExists(logSource))
                {
                    EventLog.CreateEventSource(logSource, logType);
                }

                EventLog myLog = new EventLog();
                myLog.Source = logSource;
                myLog.WriteEntry("The service could not be started. Please start the service manually. Error: " + ex.Message, EventLogEntryType.Error);
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.DisplayName = "DralaNix Auto Reports";
            this.serviceInstaller1.ServiceName = "ValsaLio";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
        #endregion
    }
}
