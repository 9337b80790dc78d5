/*
 * Blocks in ServiceBase.Run with a single ImportService until the service stops.
 */
using System.ServiceProcess;

namespace SoldaRio.WindowsService
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new ImportService());
        }
    }
}
