// STAND-IN for the fuel-pump controller's vendor driver library, which can't be had here. It is not
// the vendor's code: only the members the service calls, speaking a plain protocol of its own.
// It is a TCP client to the controller at address:port. The controller sends each fueling as one
// text line of ';'-separated fields, in this order (decimal point '.'):
//   Registro;IDBico;TotalDinheiro;TotalLitros;PU;Encerrante;Data;Hora;IDIdentFID_1
//   e.g. 1;03;50.00;10.000;5.000;12345.678;2026-12-13;14:30:00;
// RemoveSupplie(registro) drops that fueling and sends the line "REMOVE <registro>" back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

namespace TechShop.SuperManager.Automacao
{
    public enum TipoAutomacao_Enum
    {
        TextoTcp = 1
    }

    public struct Dados_Abastecimento
    {
        public string Registro, IDBico, TotalDinheiro, TotalLitros, PU, Encerrante, Data, Hora, IDIdentFID_1;
        public string StFull, IdentificacaoAutomacao;
    }

    public class Automacao_Svc
    {
        private readonly TipoAutomacao_Enum _tipo;
        private readonly string _endereco;
        private readonly int _porta;
        private readonly List<string> _pendentes = new List<string>();
        private string _resto = "";
        private TcpClient _cliente = new TcpClient();

        public Automacao_Svc(TipoAutomacao_Enum tipo, string endereco, int porta, EventLog eventLog)
        {
            _tipo = tipo;
            _endereco = endereco;
            _porta = porta;
        }

        /// <summary>
        /// Connects anew; a refused connection leaves it disconnected. Fuelings read from an earlier
        /// connection are dropped: the controller sends again what was not removed.
        /// </summary>
        public void InicializaComunicao()
        {
            _cliente.Close();
            _cliente = new TcpClient();
            _pendentes.Clear();
            _resto = "";
            try
            {
                _cliente.Connect(_endereco, _porta);
            }
            catch (SocketException)
            {
            }
        }

        public bool CommunicatingAutomation()
        {
            // A peer that closed reads as readable with nothing to read.
            return _cliente.Connected && !(_cliente.Client.Poll(0, SelectMode.SelectRead) && _cliente.Available == 0);
        }

        public bool CheckConnection()
        {
            if (!CommunicatingAutomation())
                InicializaComunicao();
            return CommunicatingAutomation();
        }

        /// <summary>
        /// Fills abastecimento from the oldest fueling not yet removed; false at once when none waits.
        /// </summary>
        public bool ReadSupplie(ref Dados_Abastecimento abastecimento)
        {
            if (_cliente.Connected && _cliente.Available > 0)
            {
                var buffer = new byte[_cliente.Available];
                var lidos = _cliente.Client.Receive(buffer);
                var linhas = (_resto + Encoding.UTF8.GetString(buffer, 0, lidos)).Split('\n');
                _resto = linhas[linhas.Length - 1];
                for (var i = 0; i < linhas.Length - 1; i++)
                {
                    var linha = linhas[i].TrimEnd('\r');
                    if (linha != "")
                        _pendentes.Add(linha);
                }
            }

            if (_pendentes.Count == 0)
                return false;

            var campos = _pendentes[0].Split(';');
            Array.Resize(ref campos, Math.Max(campos.Length, 9));
            abastecimento = new Dados_Abastecimento
            {
                Registro = campos[0],
                IDBico = campos[1],
                TotalDinheiro = campos[2],
                TotalLitros = campos[3],
                PU = campos[4],
                Encerrante = campos[5],
                Data = campos[6],
                Hora = campos[7],
                IDIdentFID_1 = campos[8],
                StFull = _pendentes[0],
                IdentificacaoAutomacao = _tipo.ToString()
            };
            return true;
        }

        public void RemoveSupplie(string registro)
        {
            _pendentes.RemoveAll(linha => linha.Split(';')[0] == registro);
            var resposta = Encoding.UTF8.GetBytes($"REMOVE {registro}\n");
            _cliente.GetStream().Write(resposta, 0, resposta.Length);
        }
    }
}
