using System;
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;

namespace BelroZa.WindowsService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller process;
        private ServiceInstaller service;

        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller();
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            // Must match the ServiceName set in the BelroZaService constructor, since the service
            // control manager starts the service under this name.
            service.ServiceName = "QuadaLio";
            service.Description = "Ixlebex Console Agent Service";
            // LocalSystem plus automatic start means the agent runs at boot with full local rights
            // and needs no logon.
            service.StartType = ServiceStartMode.Automatic;
            Installers.Add(process);
            Installers.Add(service);
        }

    }
}
