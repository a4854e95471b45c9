/*
 * Wraps the update service core in a service base class. The constructor builds the settings, and
 * Init creates the core from them. Init is called by OnStart under the service control manager, or
 * directly by Main in console mode.
 */
using Gallerel.Libraries.Service;
using Gallerel.Service.UpdateService;
using System.ComponentModel;
using System.ServiceProcess;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;

namespace Gallerel.Service.UpdateServiceHost
{
    public class UpdateServiceHost : SimpleServiceBase
    {
        private UpdateService.Core _core;
        IServiceSettings settings;
        private IContainer components = null;

        public UpdateServiceHost() : base("Gallerel Update Service")
        {
            InitializeComponent();

            // Uses ServiceName as left by the base constructor, and always turns debug output on.
            settings = new ServiceSettings
            {
                ServiceName = ServiceName,
                EnableDebugOutput = true
            };
        }

        public override void Init()
        {
            // Settings go by ref, so the core may replace the settings field.
            _core = new UpdateService.Core(ref settings);
        }

        protected override void OnStart(string[] args)
        {
            Init();
        }

        protected override void OnStop()
        {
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
            components = new System.ComponentModel.Container();
        }
    }
}
