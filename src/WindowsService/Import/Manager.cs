/*
 * Reads one fueling at a time from the pump automation and posts it to the API as a sale, removing
 * it from the automation only after the post succeeds. The static constructor connects to the
 * automation set in the settings. DoWork, run by the timer, reloads settings, checks configuration
 * and the connection, then under a lock reads, validates, posts and removes the fueling. The lock
 * stops overlapping timer callbacks from handling the same fueling. Failures are written to an
 * event log source that EvtLog creates on first use.
 */
using SoldaRio.Framework;
using SoldaRio.WindowsService.Object;
using System;
using System.Diagnostics;
using TechShop.SuperManager.Automacao;

namespace SoldaRio.WindowsService.Import
{
    internal static class Manager
    {
        private static EventLog _eventLog;
        /// <summary>
        /// Built once from the settings, so later settings reloads in DoWork do not rebuild it.
        /// </summary>
        private static readonly Automacao_Svc Automacao;
        /// <summary>
        /// Filled by ReadSupplie through ref and reset to default after a successful post.
        /// </summary>
        private static Dados_Abastecimento _abastecimentos;
        /// <summary>
        /// Guards the automation and the shared fueling field across overlapping timer callbacks.
        /// </summary>
        private static object _lockerRequestAut = new object();

        static Manager()
        {
            // Passing EvtLog here runs its getter, and so creates the event source, during static
            // initialization.
            Automacao = new Automacao_Svc((TipoAutomacao_Enum)Properties.Settings.Default.AutomationType,
                                          Properties.Settings.Default.AutomationAddress,
                                          Properties.Settings.Default.AutomationPort,
                                          EvtLog);
            Initialize();
        }

        internal static EventLog EvtLog
        {
            get
            {
                // Creating a source needs admin rights and takes effect after the source exists;
                // the source goes into the "SoldaRio" log.
                if (!EventLog.SourceExists("PPS - Importação"))
                {
                    EventLog.CreateEventSource("PPS - Importação", "SoldaRio");
                }

                if (_eventLog == null)
                {
                    _eventLog = new EventLog { Source = "PPS - Importação" };
                    try
                    {
                        _eventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
                    }
                    catch (NotSupportedException)
                    {
                        // Mono's event log has no overflow policy.
                    }
                }

                return _eventLog;
            }
        }

        private static void Initialize()
        {
            try
            {
                Automacao.InicializaComunicao();

                if (!Automacao.CommunicatingAutomation())
                {
                    EvtLog.WriteEntry("Não foi possivel inicializar a comunicação.", EventLogEntryType.Warning);
                }
                else
                {
                    EvtLog.WriteEntry("Comunicação inicializada com Sucesso!", EventLogEntryType.Information);
                }
            }
            catch (Exception e)
            {
                // Thrown from the static constructor, this reaches callers as a
                // TypeInitializationException.
                throw new Exception(e.Message, e.InnerException);
            }
        }

        internal static void DoWork(object stateObj)
        {
            // Reload picks up settings edited while the service runs.
            Properties.Settings.Default.Reload();

            if (string.IsNullOrEmpty(Properties.Settings.Default.ApiUrl) || string.IsNullOrEmpty(Properties.Settings.Default.AutomationAddress))
            {
                EvtLog.WriteEntry("Serviço não está configurado.", EventLogEntryType.Warning);
                return;
            }

            lock (_lockerRequestAut)
            {
                // Returns without reading when the automation is unreachable; the next tick tries
                // again.
                if (!Automacao.CheckConnection())
                {
                    EvtLog.WriteEntry("Não foi possivel conectar à automação.", EventLogEntryType.Warning);
                    return;
                }
                
                if (Automacao.ReadSupplie(ref _abastecimentos))
                {
                    try
                    {
                        // TryParse leaves 0 for text it cannot parse, so such values count as zero
                        // in the check below.
                        float.TryParse(_abastecimentos.TotalDinheiro, out float total);
                        float.TryParse(_abastecimentos.TotalLitros, out float litros);
                        float.TryParse(_abastecimentos.PU, out float pu);
                        
                        // A fueling is skipped only when all three values are zero or below; it is
                        // removed unposted, so it does not hold back the fuelings after it.
                        if (total <= 0 && litros <= 0 && pu <= 0)
                        {
                            Automacao.RemoveSupplie(_abastecimentos.Registro);

                            EvtLog.WriteEntry(@"Abastecimento ignorado valor inferior a R$0,01", EventLogEntryType.Warning);

                            return;
                        }

                        // Posting before RemoveSupplie means that when the post throws, the
                        // fueling is not removed and stays in the automation.
                        ApiConsume.InsertSalesMovent(ToSalesSaleMovementEdit(_abastecimentos));

                        Automacao.RemoveSupplie(_abastecimentos.Registro);

                        EvtLog.WriteEntry($"Informações do abatecimento.\r\n" +
                            $"String lida:{_abastecimentos.StFull}\r\n" +
                            $"Registro: {_abastecimentos.Registro}\r\n" +
                            $"Modelo automação: {_abastecimentos.IdentificacaoAutomacao}\r\n" +
                            $"Código do Bico: {_abastecimentos.IDBico}\r\n" +
                            $"Preço Unitário: R$ {pu} retornado pela automação.\r\n" +
                            $"Quantidade: {litros} retornado pela automação.\r\n" +
                            $"Valor de Venda: R$ {total} retornado pela automação.\r\n" +
                            $"Encerrante: {_abastecimentos.Encerrante} retornado pela automação.\r\n" +
                            $"Data/Hora: {_abastecimentos.Data} {_abastecimentos.Hora}", EventLogEntryType.Information);

                        _abastecimentos = default;
                    }
                    catch (AggregateException ex)
                    {
                        // Blocking Result calls in RestHelper wrap failures in AggregateException,
                        // and FullMessage logs every nested message.
                        EvtLog.WriteEntry(ex.FullMessage(), EventLogEntryType.Error);
                    }
                    catch (Exception ex)
                    {
                        EvtLog.WriteEntry(ex.Message, EventLogEntryType.Error);

                        // Clearing the token makes the next post log in again.
                        ApiConsume.Token = null;
                    }
                }
            }
        }

        /// <summary>
        /// decimal.Parse and DateTime.Parse use the current culture and throw on unparseable text,
        /// which is caught by the general catch in DoWork.
        /// </summary>
        private static SaleMovementEdit ToSalesSaleMovementEdit(this Dados_Abastecimento abastecimento)
        {
            return new SaleMovementEdit
            {
                MovementDate = DateTime.Parse($"{abastecimento.Data} {abastecimento.Hora}"),
                UnitaryValue = decimal.Parse(abastecimento.PU),
                Quantity = decimal.Parse(abastecimento.TotalLitros),
                NozzleCodeAutomation = abastecimento.IDBico,
                IdentifidId = abastecimento.IDIdentFID_1,
                CompanyEntityId = Properties.Settings.Default.ApiCompanyId,
                InitialTerminant = abastecimento.Encerrante,
                TotalValue = decimal.Parse(abastecimento.TotalDinheiro)
            };
        }
    }
}
