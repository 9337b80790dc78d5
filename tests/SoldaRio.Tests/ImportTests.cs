using SoldaRio.WindowsService.Import;
using SoldaRio.WindowsService.Properties;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SoldaRio.Tests
{
    /// <summary>
    /// The tests play the controller on the configured port and start the API stand-in on the
    /// configured URL; the service's state is static, so they run one at a time.
    /// </summary>
    public class ImportTests : IDisposable
    {
        private static readonly string LogFolder = Path.Combine(Path.GetTempPath(), "soldario-tests-" + Guid.NewGuid());
        private readonly TcpListener _controller = new TcpListener(IPAddress.Loopback, Settings.Default.AutomationPort);
        private TcpClient _connection;
        private SalesApi.SalesApi _api;

        static ImportTests()
        {
            // Mono writes each event log entry as a file under this folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + LogFolder);
        }

        public ImportTests()
        {
            _controller.Start();
            // A token from an earlier test's API stand-in is unknown to this test's.
            ApiConsume.Token = null;
        }

        public void Dispose()
        {
            _api?.Dispose();
            _connection?.Close();
            _controller.Stop();
        }

        private SalesApi.SalesApi StartApi(string password)
        {
            _api?.Dispose();
            return _api = new SalesApi.SalesApi(Settings.Default.ApiUrl, Settings.Default.ApiUser, password);
        }

        /// <summary>
        /// Waits for the service to connect, then sends the fueling line as the controller does.
        /// </summary>
        private StreamReader Connect(string line)
        {
            var accept = _controller.AcceptTcpClientAsync();
            Assert.True(accept.Wait(15000), "the service did not connect to the controller");
            _connection = accept.Result;
            _connection.ReceiveTimeout = 25000;
            Send(line);
            return new StreamReader(_connection.GetStream());
        }

        private void Send(string line)
        {
            var bytes = Encoding.ASCII.GetBytes(line + "\n");
            _connection.GetStream().Write(bytes, 0, bytes.Length);
            Thread.Sleep(200);
        }

        private bool Removed() => _connection.Client.Poll(500000, SelectMode.SelectRead);

        private static string[] LogEntries() =>
            Directory.GetFiles(Path.Combine(LogFolder, "SoldaRio"))
                .OrderBy(file => int.Parse(Path.GetFileNameWithoutExtension(file))).Select(File.ReadAllText).ToArray();

        private static string LastLogEntry() => LogEntries().Last();

        [Fact]
        public void ServicePostsAFuelingRemovesItAndStops()
        {
            var api = StartApi(Settings.Default.ApiPassword);
            InicializeService.StartService();
            var controller = Connect("7;03;50.00;10.000;5.000;12345.678;2026-12-13;14:30:00;FID9");

            Assert.Equal("REMOVE 7", controller.ReadLine());
            InicializeService.StopService();
            var sale = Assert.Single(api.Sales);
            Assert.Equal(10.000m, (decimal)sale["Quantity"]);
            Assert.Equal(50.00m, (decimal)sale["TotalValue"]);
            Assert.Equal(5.000m, (decimal)sale["UnitaryValue"]);
            Assert.Equal("03", (string)sale["NozzleCodeAutomation"]);
            Assert.Equal("FID9", (string)sale["IdentifidId"]);
            Assert.Equal(new DateTime(2026, 12, 13, 14, 30, 0), (DateTime)sale["MovementDate"]);
            Assert.Equal(Settings.Default.ApiCompanyId, (Guid)sale["CompanyEntityId"]);
            Assert.Contains(LogEntries(), entry => entry.Contains("Serviço parado com sucesso!"));

            // A tick would now warn that the controller can't be reached.
            _connection.Close();
            _controller.Stop();
            var entries = LogEntries().Length;
            Thread.Sleep(11000);
            Assert.Equal(entries, LogEntries().Length);
        }

        [Fact]
        public void ZeroFuelingIsRemovedUnpostedAndTheNextIsPosted()
        {
            var api = StartApi(Settings.Default.ApiPassword);
            Manager.DoWork(null);
            var controller = Connect("9;03;0;0;0;12345.678;2026-12-13;14:31:00;");
            Send("12;03;50.00;10.000;5.000;12355.678;2026-12-13;14:32:00;");

            Manager.DoWork(null);
            Assert.Empty(api.Sales);
            Assert.Equal("REMOVE 9", controller.ReadLine());
            Assert.Contains("Abastecimento ignorado", LastLogEntry());

            Manager.DoWork(null);
            Assert.Single(api.Sales);
            Assert.Equal("REMOVE 12", controller.ReadLine());
        }

        [Fact]
        public void FailedPostsKeepTheFuelingUntilTheApiTakesIt()
        {
            Manager.DoWork(null);
            var controller = Connect("10;04;30.00;6.000;5.000;22345.678;2026-12-13;15:00:00;");

            // No API: the HTTP failure is logged in full, the token stays.
            Manager.DoWork(null);
            Assert.False(Removed());
            Assert.Contains("EntryType: 1", LastLogEntry());

            // Refused credentials: nothing is posted.
            var api = StartApi("wrong password");
            Manager.DoWork(null);
            Assert.Empty(api.Sales);
            Assert.False(Removed());
            Assert.Contains("Tentativa de conexão com o servidor falhou", LastLogEntry());

            // The right API: the next tick logs in and posts.
            api = StartApi(Settings.Default.ApiPassword);
            Manager.DoWork(null);
            Assert.Single(api.Sales);
            Assert.Equal("REMOVE 10", controller.ReadLine());

            // A refused token is cleared, so the tick after logs in again.
            api = StartApi(Settings.Default.ApiPassword);
            Send("11;04;10.00;2.000;5.000;22347.678;2026-12-13;15:05:00;");
            Manager.DoWork(null);
            Assert.Empty(api.Sales);
            Manager.DoWork(null);
            Assert.Single(api.Sales);
            Assert.Equal("REMOVE 11", controller.ReadLine());
        }

        [Fact]
        public void UnreachableControllerIsWarned()
        {
            _controller.Stop();

            Manager.DoWork(null);

            Assert.Contains("Não foi possivel conectar à automação.", LastLogEntry());
        }
    }
}
