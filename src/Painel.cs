/*
 * Binds the panel's named buttons and lists to handlers, and most of them run through
 * ExecutarOperacao, which hands each task a log callback. Control changes made inside those tasks
 * are wrapped in NaInterface. The handlers cover per-game GPU preference, tweak categories, power
 * and input settings, network commands, memory reduction of open apps, temp-file cleanup and an
 * elevated restart. Shared flags link them: executando blocks some actions while a task is
 * running, fechada stops the game loop, and planosCarregados is cleared after power changes. Loops
 * count failures per item and then throw one exception at the end, so every item is still tried.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace SelviTec
{
    internal sealed partial class Painel
    {
        /// <summary>
        /// Set while an operation is running. Cleanup, elevation and similar handlers check it and
        /// refuse to start a second action.
        /// </summary>
        private bool executando;
        /// <summary>
        /// Cleared after any power change so the plan list is read again instead of showing stale
        /// data.
        /// </summary>
        private bool planosCarregados;
        private uint[] entradaCarregada;
        private ExecucaoJanela execucaoJanela;
        private StackPanel detalhesPc;
        private StackPanel gruposSensores;
        private TextBlock resumoPlaca;
        private TextBlock resumoCpu;
        private TextBlock resumoRam;
        private TextBlock resumoGpu;
        private TextBlock estadoSensores;
        private bool carregandoHardware;
        private Grafico graficoGpu;
        private TextBlock valorGpu;
        private TextBlock descricaoGpu;
        private Grafico graficoDiscoAtividade;
        private TextBlock valorDiscoAtividade;
        private TextBlock descricaoDiscoIo;
        /// <summary>
        /// Tweak rows filtered by their Grupo value in ConfigurarCategoria, so each category button
        /// touches only its own rows.
        /// </summary>
        private readonly LinhaAjuste[] ajustes;
        private readonly DispatcherTimer timer;
        private readonly Grafico[] graficos;
        private string paginaAtual;
        private bool lendoMonitor;
        private bool lendoApps;
        /// <summary>
        /// Checked inside the GPU game loop so a long pass stops once this flag is set.
        /// </summary>
        private bool fechada;

        /// <summary>
        /// Each handler is found by the control name passed to Clique or Obter, so a renamed
        /// control in the markup must be renamed here too.
        /// </summary>
        private void ConfigurarOperacoes()
        {
            Clique("OtimizarPC", OtimizarPC);
            Clique("EscolherJogosOtimizacao", () => Navegar("Gpu"));
            Clique("CopiarHistorico", () =>
            {
                var texto = Obter<TextBox>("LogOperacoes").Text;
                // An empty history shows a notice instead of placing an empty string on the
                // clipboard.
                if (texto.Length == 0) { MostrarMensagem("O histórico está vazio."); return; }
                // Clipboard.SetText throws ExternalException when the clipboard cannot be opened,
                // often because another process holds it. The user is then asked to retry instead
                // of the app failing.
                try { Clipboard.SetText(texto); MostrarMensagem("Histórico copiado."); }
                catch (ExternalException) { MostrarMensagem("Não foi possível copiar o histórico. Tente novamente."); }
            });
            Clique("AbrirSistemaLeve", () => Navegar("SistemaLeve"));
            Clique("DiagnosticarSistema", () => ExecutarOperacao("Diagnóstico do sistema", DiagnosticarSistema));
            Clique("AplicarSistemaLeve", AplicarSistemaLeve);
            Clique("RevisarInicioSistema", () => Navegar("Inicializacao"));
            Clique("RevisarRamSistema", () => Navegar("Memoria"));
            // Switches to the storage page and starts a normal analysis there, not the recovery
            // view.
            Clique("RevisarDiscoSistema", () => { Navegar("Armazenamento"); LerLimpeza(false); });
            Clique("RestaurarSistemaLeve", RestaurarTudo);

            Clique("AtualizarGpu", AtualizarGpu);
            Clique("EscolherJogoGpu", () =>
            {
                var dialogo = new OpenFileDialog
                {
                    Title = "Selecionar o executável do jogo",
                    Filter = "Executável do jogo (*.exe)|*.exe",
                    CheckFileExists = true
                };
                // ShowDialog returns bool?, so a cancelled or closed dialog (false or null) leaves
                // the current path as it is.
                if (dialogo.ShowDialog(Janela) == true) Obter<TextBox>("JogoGpu").Text = dialogo.FileName;
            });
            Clique("OtimizarGpu", () => AlterarGpu(false));
            Clique("RestaurarGpu", () => AlterarGpu(true));
            // Picking an already registered game copies its path into the text box. A null
            // selection, which appears when ItemsSource is replaced, is ignored.
            Obter<ComboBox>("JogosGpu").SelectionChanged += (sender, args) =>
            {
                var item = Obter<ComboBox>("JogosGpu").SelectedItem as string;
                if (item != null) Obter<TextBox>("JogoGpu").Text = item;
            };
            Clique("OtimizarEnergiaDireto", () => ExecutarOperacao("Otimizar energia para jogos", AplicarEnergiaDireta));
            Clique("OtimizarEntradaDireto", () => ExecutarOperacao("Otimizar mouse e teclado", log => AplicarEntradaDireta(log, false)));
            Clique("AtualizarPlanos", CarregarPlanos);
            Clique("LerPlano", LerPlanoSelecionado);
            Clique("LerEntrada", LerEntrada);
            Clique("AplicarEntrada", AplicarEntrada);
            Clique("RestaurarEntrada", () => ExecutarOperacao("Restaurar mouse e teclado", log =>
            {
                EditorEntrada().Restaurar(log);
                // Reads the live values back after restoring, so the fields show what Windows
                // actually holds.
                PreencherEntrada(entradaWindows.Ler());
            }));
            Clique("AplicarEnergia", AplicarEnergia);
            Clique("RestaurarEnergia", () => ExecutarOperacao("Restaurar energia", log =>
            {
                new ConfiguradorEnergia(consultaEnergia, registroEnergia, comandos).Restaurar(log);
                // Both the power configurator and the high-performance plan copy are undone, in
                // that order. The plan list is then marked stale.
                new PlanoAltoDesempenho(consultaEnergia, new CopiaPlanoRegistro()).Restaurar();
                planosCarregados = false;
            }));
            Clique("DiagnosticarRede", () => ExecutarOperacao("Diagnóstico de rede", log =>
            {
                comandos.Executar("ipconfig.exe", "/all", log);
                // Sends four echo requests, each with a 1000 ms timeout, so the step takes a few
                // seconds at most.
                comandos.Executar("ping.exe", "-n 4 -w 1000 1.1.1.1", log);
            }));
            Clique("LimparDns", () => ExecutarOperacao("Limpar cache DNS", log => comandos.Executar("ipconfig.exe", "/flushdns", log)));
            Clique("ReduzirMemoriaApps", ReduzirMemoriaSelecionada);
            Clique("ReduzirMemoriaSelviTec", () => ExecutarOperacao("Memória do SelviTec", log => log(AplicativoAberto.ReduzirMemoriaPropria())));
            Clique("AnalisarTemporarios", () => LerLimpeza(false));
            Clique("LimparTemporariosAgora", () =>
            {
                if (executando) { MostrarMensagem("Aguarde a operação atual terminar."); return; }
                // The default button is No, so pressing Enter by reflex does not delete files.
                if (MessageBox.Show(Janela, "Excluir definitivamente temporários elegíveis com mais de 7 dias das pastas Temp da conta e do Windows?", "Hyper · Limpeza", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    ExecutarOperacao("Limpar temporários", LimparTemporariosAutomaticamente, null, null, true);
            });
            Clique("VerRecuperacao", () => LerLimpeza(true));
            Clique("SelecionarArquivos", () =>
            {
                // Marks every listed file. Refresh redraws the list so the checkboxes show the new
                // state.
                foreach (var arquivo in arquivosLimpeza) arquivo.Selecionado = true;
                Obter<ItemsControl>("ArquivosLimpeza").Items.Refresh();
            });
            Clique("MoverArquivos", () => AlterarArquivos("Mover para recuperação", limpeza.Mover, false));
            Clique("RestaurarArquivos", () => AlterarArquivos("Restaurar arquivos", limpeza.Restaurar, false));
            Clique("ExcluirArquivos", () => AlterarArquivos("Excluir definitivamente", limpeza.Excluir, true));
            Clique("AbrirComoAdministrador", AbrirComoAdministrador);
            Clique("OtimizarAparencia", () => AplicarCategoria("Visual"));
            Clique("OtimizarExplorador", () => AplicarCategoria("Explorador"));
            Clique("OtimizarPrivacidade", () => AplicarCategoria("Privacidade"));
            Clique("OtimizarJogos", () => AplicarCategoria("Jogos"));
        }

        private static bool TemAcessoAdministrador()
        {
            // WindowsIdentity is disposable, so it is released once the role check is done.
            using (var identidade = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identidade).IsInRole(WindowsBuiltInRole.Administrator);
        }

        private void AbrirComoAdministrador()
        {
            try
            {
                // Refused during an operation so a running task is not cut off when this window
                // closes.
                if (executando) { MostrarMensagem("Aguarde a operação atual terminar."); return; }
                if (TemAcessoAdministrador()) { MostrarMensagem("O Hyper já está com acesso de administrador."); return; }
                using (var processo = Process.GetCurrentProcess())
                {
                    // Starts a new copy of this executable with the runas verb, which needs
                    // UseShellExecute. If the user declines the elevation prompt, Process.Start
                    // throws and the catch below keeps this window open.
                    using (Process.Start(new ProcessStartInfo(processo.MainModule.FileName) { UseShellExecute = true, Verb = "runas" })) { }
                }
                // Closes only after the elevated copy has started, so one instance is left
                // running.
                Janela.Close();
            }
            catch (Exception ex)
            {
                MostrarMensagem("A nova janela não foi aberta. " + ex.Message);
            }
        }

        private EntradaGamer EditorEntrada()
        {
            // A new editor is built on each call, over the same shared reader and registry
            // objects.
            return new EntradaGamer(entradaWindows, registroEntrada);
        }

        private void AtualizarGpu()
        {
            ExecutarOperacao("Detectar GPU AMD e NVIDIA", log =>
            {
                // Adapters are read inside the operation. The list, game combo and count text are
                // then set together through NaInterface.
                var placas = Sistema.Gpus();
                NaInterface(() =>
                {
                    Obter<ItemsControl>("PlacasGpu").ItemsSource = placas;
                    Obter<ComboBox>("JogosGpu").ItemsSource = registroGpu.Jogos();
                    Obter<TextBlock>("EstadoGpu").Text = placas.Length + " adaptadores detectados";
                });
                foreach (var placa in placas) log(placa.Titulo + " · " + placa.Valor + " · " + placa.Detalhe);
            });
        }

        private void AlterarGpu(bool restaurar)
        {
            try
            {
                // GetFullPath normalizes the typed path and throws on empty text, which the catch
                // shows as a message. The file only has to exist when applying, so a preference
                // can still be restored for an executable that was deleted.
                var jogo = Path.GetFullPath(Obter<TextBox>("JogoGpu").Text.Trim());
                if (!string.Equals(Path.GetExtension(jogo), ".exe", StringComparison.OrdinalIgnoreCase) || (!restaurar && !File.Exists(jogo)))
                    throw new InvalidOperationException("Selecione o executável do jogo.");
                // Validation runs before the operation starts, so an invalid path shows a message
                // box and never reaches the history.
                ExecutarOperacao(restaurar ? "Restaurar GPU do jogo" : "Priorizar GPU para o jogo", log =>
                {
                    var otimizador = new OtimizadorGpu(registroGpu);
                    if (restaurar) otimizador.Restaurar(jogo);
                    else otimizador.Aplicar(jogo, true);
                    log(Path.GetFileName(jogo) + (restaurar ? " · Preferência original restaurada." : " · Preferência de alto desempenho gravada e confirmada. Reabra o jogo."));
                    // The registry now holds a changed set of games, so the combo is reloaded from
                    // it.
                    NaInterface(() => Obter<ComboBox>("JogosGpu").ItemsSource = registroGpu.Jogos());
                });
            }
            catch (Exception ex)
            {
                MostrarMensagem(ex.Message);
            }
        }

        private void AplicarGpuConhecida(InfoSistema[] placas, Action<string> log)
        {
            // Only NVIDIA and AMD vendor values are kept, in order of first appearance. For
            // example, NVIDIA, Intel, NVIDIA gives "NVIDIA". With no match the label falls back to
            // the Windows-managed text.
            var fabricantes = placas.Select(placa => placa.Valor).Where(nome => nome == "NVIDIA" || nome == "AMD").Distinct().ToArray();
            var nomePlaca = fabricantes.Length == 0 ? "GPU gerenciada pelo Windows" : string.Join(" + ", fabricantes);
            foreach (var placa in placas) log("Placa gráfica · " + placa.Titulo + " · " + placa.Detalhe);

            var cadastrados = new HashSet<string>(registroGpu.Jogos(), StringComparer.OrdinalIgnoreCase);
            // Registered and detected paths are merged without regard to letter case, so a game
            // found both ways is applied once and reported as registered.
            var caminhos = cadastrados.Union(JogosDetectados.Listar(log), StringComparer.OrdinalIgnoreCase).ToArray();
            var pendentes = 0;
            foreach (var caminho in caminhos)
            {
                // Returning here skips the summary and the final throw, so a closed panel reports
                // nothing partial.
                if (fechada) return;
                try
                {
                    // A missing executable is counted as pending like any other failure, and the
                    // loop goes on.
                    if (!File.Exists(caminho)) throw new InvalidOperationException("O executável não foi encontrado.");
                    new OtimizadorGpu(registroGpu).Aplicar(caminho, true);
                    log("GPU de alto desempenho confirmada · " + Path.GetFileName(caminho) + (cadastrados.Contains(caminho) ? " · cadastrado" : " · detectado automaticamente") + " · Reabra o jogo.");
                }
                catch (Exception ex)
                {
                    pendentes++;
                    log(Path.GetFileName(caminho) + " · " + ex.Message);
                }
            }
            // Example: 5 paths with 2 failures gives "NVIDIA · 3 jogo(s) conferidos · 2
            // pendentes".
            var resumo = caminhos.Length == 0
                ? nomePlaca + " · nenhum jogo encontrado"
                : nomePlaca + " · " + (caminhos.Length - pendentes) + " jogo(s) conferidos" + (pendentes > 0 ? " · " + pendentes + " pendentes" : "");
            NaInterface(() => Obter<TextBlock>("ResumoGpuOtimizacao").Text = resumo);
            log(resumo);
            if (caminhos.Length == 0) log("Se o jogo não estiver entre os reconhecidos, adicione o executável em Placa de vídeo.");
            // The throw comes after the summary and log, so the counts are shown even when the
            // operation ends as failed.
            if (pendentes > 0) throw new InvalidOperationException(pendentes + " jogo(s) precisam de revisão.");
        }

        private void AplicarCategoria(string grupo)
        {
            var comparacao = new List<ComparacaoAjuste>();
            // The group key "Visual" is shown to the user as "Aparência"; other keys are shown as
            // they are.
            var nome = grupo == "Visual" ? "Aparência" : grupo;
            // The same list is passed to ExecutarOperacao and filled by ConfigurarCategoria while
            // it runs, so the operation can present the before/after pairs.
            ExecutarOperacao("Ajustar " + nome, log => ConfigurarCategoria(grupo, log, comparacao), null, comparacao, true);
        }

        private void ConfigurarCategoria(string grupo, Action<string> log, List<ComparacaoAjuste> comparacao)
        {
            var falhas = 0;
            foreach (var item in ajustes.Where(item => item.Grupo == grupo))
            {
                try
                {
                    bool? anterior;
                    // A row whose Ajuste does not implement IAjusteConfiguravel throws on the
                    // cast. That is caught below and counted as a failure. Configurar reports
                    // whether it changed anything and returns the earlier state through anterior.
                    var alterado = ((IAjusteConfiguravel)item.Ajuste).Configurar(item.Ajuste.Objetivo, out anterior);
                    var resultado = new ComparacaoAjuste(item.Titulo, anterior, item.Ajuste.Objetivo);
                    comparacao.Add(resultado);
                    // The row's choice is switched to match the target now applied.
                    NaInterface(() => item.Escolha = item.Ajuste.Objetivo ? "Ativar" : "Desativar");
                    log(item.Titulo + " · " + resultado.Antes + " → " + resultado.Depois + (alterado ? " · Alterado e confirmado" : " · Já configurado"));
                }
                catch (Exception ex)
                {
                    falhas++;
                    log(item.Titulo + " · Falha · " + ex.Message);
                }
            }
            // Every row in the group is attempted first, then one exception reports how many
            // failed.
            if (falhas > 0) throw new InvalidOperationException(falhas + " ajustes precisam de revisão. Confira o histórico.");
        }

        private void AplicarEntradaDireta(Action<string> log, bool preservarFiltro = false)
        {
            // The new values start from the current Windows settings, so anything ParaJogos leaves
            // alone keeps its value.
            var entrada = EntradaGamer.ParaJogos(entradaWindows.Ler(), preservarFiltro);
            log("Mouse: aceleração desativada. Teclado: menor atraso e maior taxa de repetição do Windows.");
            if (preservarFiltro && (entrada[6] & 1) != 0) log("Teclas de Filtro preservadas como recurso de acessibilidade.");
            EditorEntrada().Aplicar(entrada, log);
            // Reads back after applying so the fields show what was actually written.
            PreencherEntrada(entradaWindows.Ler());
        }

        private void AplicarEnergiaDireta(Action<string> log)
        {
            var configuracao = ConfiguracaoEnergia.ParaJogos();
            // Overrides the value from ParaJogos on the AC side only, before the settings are
            // applied to the active plan.
            configuracao.PreferenciaCpuAC = 0;
            EditorEnergia().Aplicar(consultaEnergia.Atual(), configuracao, log);
            planosCarregados = false;
            NaInterface(() => Obter<TextBlock>("EstadoEnergia").Text = "Configuração de jogos conferida no plano ativo.");
        }

        private void ReduzirMemoriaDuranteOtimizacao(AplicativoAberto[] selecionados, Action<string> log)
        {
            // When apps were selected, only those are treated, with no check of RAM pressure, and
            // the method returns.
            if (selecionados.Length > 0)
            {
                var falhasSelecionados = 0;
                foreach (var aplicativo in selecionados)
                {
                    try { log(aplicativo.ReduzirMemoria(false)); }
                    catch (Exception ex) { falhasSelecionados++; log(aplicativo.Nome + " · " + ex.Message); }
                }
                if (falhasSelecionados > 0) throw new InvalidOperationException(falhasSelecionados + " app(s) selecionados não puderam ser tratados.");
                return;
            }

            var recursos = MonitorSistema.LerRecursos();
            // Example: 85% used is an emergency. At 70% of 8 GB, the free space is 2.4 GB, which
            // is above 1.5, so nothing is reduced. At 90% of 12 GB, 1.2 GB is free, so reduction
            // runs.
            var emergencia = recursos.Ram.HasValue && recursos.Ram.Value >= 80;
            double? folgaPercentual = recursos.Ram.HasValue ? 100 - recursos.Ram.Value : (double?)null;
            double? folgaGb = recursos.RamTotal.HasValue && folgaPercentual.HasValue ? recursos.RamTotal.Value * folgaPercentual.Value / 100 : (double?)null;
            // If total RAM is unknown, folgaGb stays null and reduction is skipped even at high
            // usage.
            if (!folgaGb.HasValue || (!emergencia && !(folgaGb.Value <= 1.5)))
            {
                log("A redução automática de memória é reservada para situações de pressão na RAM.");
                return;
            }

            var reduzidos = 0;
            var falhas = 0;
            // Only apps flagged as automatic candidates are tried. A null result means the app was
            // not reduced and does not count toward the limit.
            foreach (var aplicativo in AplicativoAberto.Listar().Where(item => item.CandidatoParaReducaoAutomatica))
            {
                try
                {
                    var resultado = aplicativo.ReduzirMemoria(true);
                    if (resultado == null) continue;
                    log(resultado);
                    // Stops after three successful reductions in one pass.
                    if (++reduzidos == 3) break;
                }
                catch (Exception ex)
                {
                    falhas++;
                    log(aplicativo.Nome + " · " + ex.Message);
                }
            }
            // A failure takes precedence. When nothing was reduced and nothing failed, the method
            // only logs that no app was eligible.
            if (falhas > 0) throw new InvalidOperationException("Alguns apps em segundo plano não puderam ser tratados.");
            if (reduzidos == 0) log("Nenhum navegador ou mensageiro minimizado estava elegível para reduzir a RAM.");
        }
    }
}
