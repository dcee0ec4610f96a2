/*
 * Installer picked up by installation tools that registers the process as a service running under
 * the LocalService account, starting automatically, with the same ServiceName that
 * EvtetecPclService sets.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace PCL
{
    /// <summary>
    /// RunInstaller(true) is what makes InstallUtil run this installer class.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        ServiceProcessInstaller serviceProcessInstaller1;
        /// <summary>
        /// Its ServiceName must match EvtetecPclService.ServiceName so the controller starts the
        /// right service.
        /// </summary>
        public ServiceInstaller serviceInstaller2;
        private IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        //Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            serviceProcessInstaller1 = new ServiceProcessInstaller();
            serviceInstaller2 = new ServiceInstaller();
            // 
            // serviceProcessInstaller1 
            serviceProcessInstaller1.Account = ServiceAccount.LocalService;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller2 
            // 
            serviceInstaller2.Description = "Evtetec Payment Service";
            serviceInstaller2.DisplayName = "Evtetec Payment Service";
            serviceInstaller2.ServiceName = "EvtetecPclService";
            serviceInstaller2.StartType = ServiceStartMode.Automatic;
            // 
            // Installers 
            // 
            Installers.AddRange(new Installer[] { serviceProcessInstaller1, serviceInstaller2 });
        }
        #endregion Component Designer generated code
    }
}
