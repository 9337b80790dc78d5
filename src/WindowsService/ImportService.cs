/*
 * Runs the import as a Windows service named SoldaRio.WindowsService, whose start and stop hand
 * straight to InicializeService.StartService and StopService.
 */
using SoldaRio.WindowsService.Import;
using System.ServiceProcess;

namespace SoldaRio.WindowsService
{
    public class ImportService : ServiceBase
    {
        public ImportService()
        {
            ServiceName = "SoldaRio.WindowsService";
        }

        protected override void OnStart(string[] args)
        {
            InicializeService.StartService();
        }

        protected override void OnStop()
        {
            InicializeService.StopService();
        }
    }
}
