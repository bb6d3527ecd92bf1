/*
 * Registers the service with Windows at install time. RunInstaller(true) lets the install tool
 * find this class, and InitializeComponent sets the account the process runs under and the
 * service's name and description.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Configuration;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Timers;
using System.IO.Pipes;
using System.Linq.Expressions;
using Microsoft.Win32;

namespace DopDFDiscover
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Discovers  Doppler direction finders on the local network";
            this.serviceInstaller1.DisplayName = "DopDFDiscover";
            this.serviceInstaller1.ServiceName = "DopDFDiscover";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                    this.serviceProcessInstaller1,
                    this.serviceInstaller1});

        }

    }
}
