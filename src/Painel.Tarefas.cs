/*
 * Runs the panel's long operations and its inventory, hardware, monitor and app-list reads on
 * thread-pool tasks, then writes the results back into controls looked up by name once the await
 * returns. Most entry points guard against re-entry with a flag or set and clear it in a finally
 * block, so a failure cannot leave them locked. Results are shown only while the window is not
 * closed (fechada), and monitor readings only while the same page is still active.
 * ExecutarOperacao can measure before and after the operation and show a comparison, and
 * VerificacaoSistema supplies an operation that runs the system checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace SelviTec
{
    sealed partial class Painel
    {
        private sealed partial class ExecucaoOtimizacao
        {
            public void ExibirAnalise() { painel.Obter<TextBlock>("ResumoAnalise").Text = analise.Origem + " · " + analise.Motivo; }
            private void ExibirEnergia() { painel.Obter<TextBlock>("EstadoEnergia").Text = "Configuração recomendada conferida no plano ativo."; }
            private static bool Mudou(Painel.ComparacaoAjuste item) { return item.Mudou; }
            /// <summary>
            /// Wraps the step index in a reference object, so every Passo holding it reads the
            /// current value rather than its own copy.
            /// </summary>
            internal sealed class Progresso
            {
                public int indice;
            }

            internal sealed class Passo
            {
                public Painel.ExecucaoOtimizacao.Progresso progresso;
                public Painel.ExecucaoOtimizacao execucao;
                public KeyValuePair<string, Action<Action<string>>> etapa;
                /// <summary>
                /// Progress runs from 10 up to just under 90. With 5 steps and indice 2, the bar is
                /// 10 + 80*2/5 = 42 and the label reads "3 / 5".
                /// </summary>
                public void Exibir() { execucao.painel.ExibirEtapaOtimizacao(10d + 80d * progresso.indice / execucao.etapas.Length, (progresso.indice + 1) + " / " + execucao.etapas.Length, etapa.Key); }
            }
        }

        async void ExecutarOperacao(string titulo, Action<Action<string>> operacao, Action depois = null, List<ComparacaoAjuste> comparacao = null, bool medir = false, Action<bool> aoMedir = null)
        {
            // The flag is checked and set on the UI thread before the first await, so a second
            // request is refused instead of running alongside the first.
            if (executando) { MostrarMensagem("Aguarde a operação atual terminar."); return; }
            executando = true;
            // Switches to the history tab so that lines logged through Registrar are visible while
            // the operation runs.
            Obter<TabControl>("AbasExecucao").SelectedItem = Obter<TabItem>("AbaHistorico");
            Obter<TextBlock>("EstadoOperacao").Text = titulo + " · Executando…";
            MostrarMensagem(Obter<TextBlock>("EstadoOperacao").Text);
            // Clears earlier results up front, so stale comparison or measurement lists are not
            // shown during the run.
            if (comparacao != null)
            {
                Obter<ItemsControl>("ListaComparacao").ItemsSource = null;
                Obter<TextBlock>("ResumoComparacao").Text = "Conferindo as preferências do Windows…";
            }
            if (medir)
            {
                Obter<ItemsControl>("ListaMedicoes").ItemsSource = null;
                Obter<TextBlock>("ResumoMedicoes").Text = titulo + " · Medição em andamento.";
            }
            // These are assigned inside the worker lambda and read in the outer finally, after the
            // await has brought execution back to the UI thread.
            Leitura antes = null;
            Leitura depoisDeExecutar = null;
            Registrar(titulo);
            try
            {
                await Task.Run(() =>
                {
                    // The BloqueioUsuario instance is disposed when the operation ends, including
                    // when it throws.
                    using (new BloqueioUsuario())
                    {
                        if (medir)
                        {
                            // aoMedir gets false before the first measurement and true before the
                            // second, each time marshalled to the UI thread.
                            if (aoMedir != null) NaInterface(() => aoMedir(false));
                            antes = MedirParaComparacao(titulo, "antes");
                            NaInterface(() => MostrarMensagem(titulo + " · Executando…"));
                        }
                        // The operation receives Registrar as its log callback, so its messages
                        // land in the history.
                        try { operacao(Registrar); }
                        finally
                        {
                            // The after-measurement sits in finally, so it is still taken when the
                            // operation throws. It is skipped once the window has closed.
                            if (medir && !fechada)
                            {
                                if (aoMedir != null) NaInterface(() => aoMedir(true));
                                depoisDeExecutar = MedirParaComparacao(titulo, "depois");
                            }
                        }
                    }
                });
                if (!fechada) Obter<TextBlock>("EstadoOperacao").Text = titulo + " · Concluído. Confira os detalhes.";
            }
            catch (Exception ex)
            {
                // An exception thrown by the operation surfaces through the await and only marks
                // the status as a failure. The refresh and displays in finally still run.
                Registrar("Falha · " + ex.Message);
                if (!fechada) Obter<TextBlock>("EstadoOperacao").Text = titulo + " · Falha. Confira os detalhes.";
            }
            finally
            {
                // The flag is reset first so a later request is accepted. The refresh, the depois
                // callback, the comparison and the measurements then follow, in that order, only
                // while the window is open.
                executando = false;
                if (!fechada)
                {
                    AtualizarAjustes();
                    if (paginaAtual == "Memoria") AtualizarMonitor();
                    MostrarMensagem(Obter<TextBlock>("EstadoOperacao").Text);
                    if (depois != null) depois();
                    if (comparacao != null) ExibirComparacao(titulo, comparacao);
                    if (medir) ExibirMedicoes(titulo, antes, depoisDeExecutar);
                }
            }
        }

        async void AtualizarInventario(string pagina)
        {
            // HashSet.Add returns false when this page is already loading, so each page has its
            // own guard while different pages can load at the same time.
            if (fechada || !paginasCarregando.Add(pagina)) return;
            // Control names are built from the page. For example, "Drivers" gives
            // AtualizarDrivers, StatusDrivers and ListaDrivers.
            var botao = Obter<Button>("Atualizar" + pagina);
            var estado = Obter<TextBlock>("Status" + pagina);
            botao.IsEnabled = false;
            estado.Text = "Carregando…";
            try
            {
                // The reader delegate is looked up inside try, so a failed lookup or read ends in
                // the catch message.
                object[] itens = await Task.Run(leitores[pagina]);
                if (!fechada)
                {
                    Obter<ItemsControl>("Lista" + pagina).ItemsSource = itens;
                    // The time is formatted with Cultura on a 24-hour clock.
                    estado.Text = (itens.Length == 0) ? "Nenhum item disponível nesta leitura." : (itens.Length + " itens · Atualizado às " + DateTime.Now.ToString("HH:mm:ss", Cultura));
                }
            }
            catch (Exception ex)
            {
                if (!fechada)
                {
                    Obter<ItemsControl>("Lista" + pagina).ItemsSource = null;
                    estado.Text = "Não foi possível ler os dados. " + ex.Message;
                }
            }
            finally
            {
                // The page is removed in finally so it can be reloaded after a failure.
                paginasCarregando.Remove(pagina);
                if (!fechada) botao.IsEnabled = true;
            }
        }

        private sealed class VerificacaoSistema
        {
            public Painel painel;
            public bool arquivos;
            public bool imagem;
            public bool disco;
            /// <summary>
            /// Each enabled check runs in a fixed order: DISM CheckHealth, then sfc /verifyonly,
            /// then chkdsk on the system drive (C:\Windows\system32 gives root "C:\", trimmed to
            /// "C:"). An InvalidOperationException from one command is logged and counted so the
            /// next checks still run, while other exception types stop the sequence. Checks are
            /// skipped once the window closes. A nonzero count throws at the end so
            /// ExecutarOperacao reports a failure.
            /// </summary>
            public void Verificar(Action<string> log) { var pendencias = 0; Action<string, string> executar = (programa, argumentos) => { if (painel.fechada) return; try { painel.comandos.Executar(programa, argumentos, log); } catch (InvalidOperationException ex) { pendencias++; log(ex.Message); } }; if (imagem) executar("dism.exe", "/Online /Cleanup-Image /CheckHealth"); if (arquivos) executar("sfc.exe", "/verifyonly"); if (disco) executar("chkdsk.exe", Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\')); if (pendencias != 0) throw new InvalidOperationException("Confira os resultados de cada verificação no histórico."); }
        }

        async void CarregarHardware()
        {
            if (carregandoHardware || fechada) return;
            carregandoHardware = true;
            Obter<TextBlock>("StatusDispositivo").Text = Idioma.Texto("Carregando…");
            try
            {
                DadoHardware[] dados = await Task.Run(() => HardwareDetalhado.Ler());
                // If the window closed during the read, nothing is displayed, but finally still
                // clears carregandoHardware.
                if (fechada) return;
                ExibirHardwareDetalhado(dados);
            }
            catch (Exception ex)
            {
                resumoPlaca.Text = "Não foi possível completar a leitura. " + ex.Message;
            }
            finally
            {
                carregandoHardware = false;
            }
        }

        async void AtualizarMonitor()
        {
            // Reads only while the timer is running and no earlier read is still pending.
            if (lendoMonitor || !timer.IsEnabled) return;
            lendoMonitor = true;
            try
            {
                // The page is captured before the await to decide which reader runs and to detect
                // a page change afterwards.
                string pagina = paginaAtual;
                AmostraSensor[] amostras = null;
                // The Memoria page uses MonitorSistema.LerRecursos and other pages use
                // monitor.Ler. Sensor samples are read only for HardwareMonitor and Desempenho,
                // and are fed the reading just taken.
                Leitura leitura = await Task.Run(() => { Leitura lida = pagina == "Memoria" ? MonitorSistema.LerRecursos() : monitor.Ler(); if (pagina == "HardwareMonitor" || pagina == "Desempenho") amostras = leitorSensores.Ler(lida); return lida; });
                // The result is dropped if the timer stopped or the user changed page during the
                // read.
                if (timer.IsEnabled && paginaAtual == pagina)
                {
                    if (pagina == "Memoria") ExibirUsoMemoria(leitura); else ExibirLeitura(leitura);
                    if (amostras != null) ExibirSensores(amostras);
                }
            }
            catch (Exception)
            {
                // On failure an empty Leitura is shown, which replaces the previous values.
                if (timer.IsEnabled) { if (paginaAtual == "Memoria") ExibirUsoMemoria(new Leitura()); else ExibirLeitura(new Leitura()); }
            }
            finally
            {
                lendoMonitor = false;
            }
        }

        async void AtualizarApps()
        {
            if (lendoApps || fechada) return;
            lendoApps = true;
            Obter<Button>("AtualizarApps").IsEnabled = false;
            var semApps = Obter<TextBlock>("SemApps");
            try
            {
                AplicativoAberto[] apps = await Task.Run(() => AplicativoAberto.Listar());
                if (fechada) return;
                Obter<ItemsControl>("Aplicativos").ItemsSource = apps;
                semApps.Text = "Nenhum aplicativo com janela aberta foi encontrado nesta sessão.";
                // The message text is always set, but it is shown only when the list is empty.
                semApps.Visibility = apps.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
                if (fechada) return;
                semApps.Text = "Não foi possível atualizar a lista. Tente novamente.";
                semApps.Visibility = Visibility.Visible;
            }
            finally
            {
                lendoApps = false;
                if (!fechada)
                    Obter<Button>("AtualizarApps").IsEnabled = true;
            }
        }

        async void PedirFechamento(AplicativoAberto app)
        {
            // The dialog defaults to No, so pressing Enter does not send the close request.
            var resposta = MessageBox.Show(Janela, "Pedir o fechamento de " + app.Nome + "?\n\nSalve seus arquivos antes de continuar.", "Hyper · Liberar memória", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (resposta != MessageBoxResult.Yes) return;
            var enviado = app.SolicitarFechamento();
            MostrarMensagem(enviado ? "Pedido enviado. Responda a qualquer aviso do aplicativo." : "O aplicativo já fechou ou não aceitou o pedido de fechamento.");
            // Waits 1200 ms before refreshing the list, and only if the Memoria page is still
            // open.
            await Task.Delay(1200);
            if (!fechada && paginaAtual == "Memoria")
                AtualizarApps();
        }
    }
}
