/*
 * Starts and stops the timer that calls Manager.DoWork at once and then every 10 seconds on a
 * thread-pool thread.
 */
using System;
using System.Threading;
using Timer = System.Threading.Timer;

namespace SoldaRio.WindowsService.Import
{
    public static class InicializeService
    {
        private static Timer _doServiceWork;
        public static void StartService()
        {
            _doServiceWork = new Timer(Manager.DoWork, null, TimeSpan.Zero, TimeSpan.FromSeconds(10));
            Manager.EvtLog.WriteEntry("Serviço inicializado com sucesso!");
        }

        public static void StopService()
        {
            // Change returns true when the timer was stopped; only then is it disposed and the
            // stop logged.
            if (_doServiceWork.Change(Timeout.Infinite, Timeout.Infinite))
            {
                _doServiceWork.Dispose();
                Manager.EvtLog.WriteEntry("Serviço parado com sucesso!");
            }
        }
    }
}
