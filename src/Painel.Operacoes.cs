/*
 * Runs the panel's system-tuning actions. These are a multi-step game profile, lighter visual
 * tweaks, mouse and keyboard settings, power plans, memory reduction of selected apps, service
 * start and stop, and temporary-file cleanup. Most actions share one pattern: check the
 * `executando` busy flag, read controls and confirm with a MessageBox, then pass
 * `ExecutarOperacao` a lambda that receives a log callback. Inside those lambdas, control updates
 * go through `NaInterface`. Several fields carry state between actions. `entradaCarregada` holds
 * the input baseline, `arquivosLimpeza` the current file list, `execucaoJanela` the profile's
 * progress window, and `planosCarregados` whether plans were loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace SelviTec
{
    internal sealed partial class Painel
    {
        /// <summary>
        /// Runs the ten-step profile in array order. Checkbox states and the selected apps are
        /// captured here, before the run starts. Both checkboxes are then disabled, so the run uses
        /// the choices made at confirmation time.
        /// </summary>
        private void OtimizarPC()
        {
            // Refuses to start while another operation is flagged as running, before any dialog or
            // UI change.
            if (executando)
            {
                MostrarMensagem("Aguarde a operação atual terminar.");
                return;
            }

            // These locals are captured by the step closures. `analise` and `hardware` are filled
            // by the first step and read by later ones. If detection throws, they stay null for
            // the rest of the run.
            int falhas = 0;
            bool concluiu = false;
            AnalisePc analise = null;
            HardwarePc hardware = null;
            List<ComparacaoAjuste> comparacao = new List<ComparacaoAjuste>();
            // Comparing with `true` treats an indeterminate (null) checkbox as unchecked.
            bool limparMemoria = Obter<CheckBox>("IncluirMemoriaOtimizacao").IsChecked == true;
            bool limparTemporarios = Obter<CheckBox>("IncluirTemporariosOtimizacao").IsChecked == true;
            // If ItemsSource is null or not a sequence of `AplicativoAberto`, the `as` gives null
            // and an empty list is used. `ToArray` freezes the selection, so a list refresh by
            // `AtualizarApps` does not change which apps the memory step processes.
            AplicativoAberto[] appsSelecionados = (Obter<ItemsControl>("Aplicativos").ItemsSource as IEnumerable<AplicativoAberto> ?? Enumerable.Empty<AplicativoAberto>())
                .Where(app => app.Selecionado).ToArray();
            // Each entry pairs a display name, used in progress text and log lines, with the
            // action that runs the step.
            KeyValuePair<string, Action<Action<string>>>[] etapas = new[]
            {
                new KeyValuePair<string, Action<Action<string>>>("Detectar CPU, RAM, GPU e bateria", log =>
                {
                    analise = AnaliseLocal.Analisar(HardwarePc.Ler(), log);
                    hardware = analise.Hardware;
                    // Dedicated adapters win over integrated ones. For example, `GpusExternas` 0
                    // and `GpusIntegradas` 1 picks the second message, and 0 and 0 picks the
                    // third.
                    string detectados = hardware.GpusExternas > 0
                        ? "Placa de vídeo dedicada detectada. Renderização llevada ao dGPU."
                        : hardware.GpusIntegradas > 0
                            ? "Sem placa externa. O Windows usará o processador gráfico disponível."
                            : "GPU não identificada pelo Windows.";
                    NaInterface(() => Obter<TextBlock>("ResumoGpuOtimizacao").Text = "CPU e memória ajustadas · GPU · " + detectados);
                    // Builds the app count for the log: 1 gives the singular text, 3 gives "3
                    // aplicativos selecionados", and 0 is replaced just below.
                    string itens = appsSelecionados.Length == 1 ? "1 aplicativo selecionado" : appsSelecionados.Length + " aplicativos selecionados";
                    if (appsSelecionados.Length == 0)
                    {
                        itens = "nenhum app selecionado";
                    }
                    log("Hardware analisado · " + hardware.Cpus + " CPU(s), " + hardware.Gpus.Length + " GPU(s), " + hardware.Baterias + " bateria(s), " + itens);
                }),
                new KeyValuePair<string, Action<Action<string>>>("Priorizar desempenho da CPU", log => AperfeicoarEnergia(log, analise, comparacao)),
                new KeyValuePair<string, Action<Action<string>>>("Detectar jogos e priorizar a placa de vídeo", log => AplicarSelecaoGpu(log, analise, comparacao)),
                new KeyValuePair<string, Action<Action<string>>>("Configurar mouse e teclado", log => AplicarEntradaDireta(log, true)),
                new KeyValuePair<string, Action<Action<string>>>("Configurar recursos de jogos", log => ConfigurarRecursosJogos(log, comparacao)),
                new KeyValuePair<string, Action<Action<string>>>("Reduzir efeitos visuais do Windows", log => ConfigurarCategoria("Visual", log, comparacao)),
                new KeyValuePair<string, Action<Action<string>>>("Ajustar o Explorador de arquivos", log => ConfigurarCategoria("Explorador", log, comparacao)),
                new KeyValuePair<string, Action<Action<string>>>("Aplicar preferências de privacidade", log => ConfigurarCategoria("Privacidade", log, comparacao)),
                new KeyValuePair<string, Action<Action<string>>>("Limpar arquivos temporários antigos", log =>
                {
                    // Reads the flag captured at start. When it is off, the step only logs and
                    // still counts as completed.
                    if (limparTemporarios)
                    {
                        LimparTemporariosAutomaticamente(log);
                    }
                    else
                    {
                        log("Arquivos temporários · Desmarcados");
                    }
                }),
                new KeyValuePair<string, Action<Action<string>>>("Revisar o uso de memória", log =>
                {
                    if (!limparMemoria)
                    {
                        log("Redução de memória · Desmarcada");
                        return;
                    }

                    // With nothing selected, the step logs and refreshes the app list, then ends
                    // without failing.
                    if (appsSelecionados.Length == 0)
                    {
                        log("Redução de memória · Nenhum aplicativo selecionado");
                        NaInterface(AtualizarApps);
                        return;
                    }
                    foreach (AplicativoAberto app in appsSelecionados)
                    {
                        // Each app's error is caught and logged on its own, so one failing app
                        // neither skips the rest nor counts as a step failure.
                        try
                        {
                            log(app.ReduzirMemoria(false));
                        }
                        catch (Exception erro)
                        {
                            log(app.Nome + " · " + erro.Message);
                        }
                    }
                    // Refreshes the app list after the reductions so its memory figures are
                    // reread.
                    NaInterface(AtualizarApps);
                })
            };

            // The confirmation comes before any control is disabled or a progress window is
            // created. Cancelling therefore leaves nothing to restore.
            if (MessageBox.Show(Janela,
                "Aplicar os ajustes de energia, GPU por jogo, entrada, efeitos visuais e privacidade? As opções de limpeza seguem as caixas marcadas no painel. Os ajustes anteriores ficam salvos para restauração.",
                "Hyper · Preparar para jogos",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Information) != MessageBoxResult.OK)
            {
                return;
            }

            // The progress window is created before the operation starts. The step loop reads its
            // `Parar` flag, and `ExibirEtapaOtimizacao` forwards progress to it while it is set.
            execucaoJanela = new ExecucaoJanela(Janela);
            var botaoOtimizar = Obter<Button>("OtimizarPC");
            botaoOtimizar.IsEnabled = false;
            botaoOtimizar.Content = "Otimizando…";
            Obter<CheckBox>("IncluirMemoriaOtimizacao").IsEnabled = false;
            Obter<CheckBox>("IncluirTemporariosOtimizacao").IsEnabled = false;
            Obter<TextBlock>("ResumoTemporariosOtimizacao").Text = "";
            Obter<TextBlock>("ResumoGpuOtimizacao").Text = "Aguardando detecção de GPU e jogos…";
            ExibirEtapaOtimizacao(0, "Preparando", "Coletando a leitura inicial do PC.");

            // Passes, in order: the operation name, the step loop, a completion callback that
            // restores the controls, the shared `comparacao` list the steps receive, and a
            // callback for the before and after measurements. The measurement callback shows 4%
            // when `depois` is false and 94% when it is true.
            ExecutarOperacao("Executar perfil PC Fast", log =>
            {
                int passo = 0;
                foreach (KeyValuePair<string, Action<Action<string>>> etapa in etapas)
                {
                    // Stop requests are checked before each step. Returning leaves concluiu false,
                    // so the run ends as "Atenção" and the steps already applied stay restorable.
                    ExecucaoJanela janela = execucaoJanela;
                    if (fechada || (janela != null && janela.Parar))
                    {
                        return;
                    }
                    string estado = "Fazendo " + etapa.Key;
                    log(estado);
                    int total = etapas.Length;
                    // Shows progress partway into the current step. With ten steps, step 0 shows
                    // (0.35 / 10) × 100 = 3.5% and step 9 shows 93.5%.
                    double progresso = Math.Min(((passo + .35) / total) * 100, 99);
                    // `progresso` and `estado` are fresh locals on each pass, so the queued UI
                    // update shows this step's values even after the loop moves on.
                    NaInterface(() => ExibirEtapaOtimizacao(progresso, estado, etapa.Key));
                    try
                    {
                        etapa.Value(log);
                        log(etapa.Key + " · Concluído");
                    }
                    catch (Exception erro)
                    {
                        // A failing step is counted and logged, and the loop continues with the
                        // next one.
                        falhas++;
                        log(etapa.Key + " · " + erro.Message);
                    }
                    passo++;
                    // After step 1 of 10 this is 10%. After the last step it would be 100, but it
                    // is capped at 99 so that only the completion callback reaches 100%.
                    double concluido = Math.Min((passo / (double)total) * 100, 99);
                    NaInterface(() => ExibirEtapaOtimizacao(concluido, "Etapa concluída", etapa.Key));
                }

                // For example, 10 steps with 2 failures logs "8 concluídos · 2 pendentes". A
                // stopped run returns earlier and never writes this line.
                log("Resumo · " + (etapas.Length - falhas) + " concluídos · " + falhas + " pendentes");
                // A failed step also ends the run as "Atenção".
                concluiu = falhas == 0;
            }, () =>
            {
                NaInterface(() =>
                {
                    // `concluiu` is true only when the loop reached the end with no failures.
                    // Otherwise the final state reads "Atenção".
                    ExibirEtapaOtimizacao(100d, concluiu ? "Concluído" : "Atenção", concluiu ? "Perfil aplicado." : "Uma ou mais etapas precisam de revisão.");
                    execucaoJanela?.Concluir(concluiu ? "Concluído · 100%" : "Atenção necessária");
                    // Clearing the field stops later `ExibirEtapaOtimizacao` calls from updating
                    // the finished window.
                    execucaoJanela = null;
                    botaoOtimizar.IsEnabled = true;
                    botaoOtimizar.Content = "Executar";
                    Obter<CheckBox>("IncluirMemoriaOtimizacao").IsEnabled = true;
                    Obter<CheckBox>("IncluirTemporariosOtimizacao").IsEnabled = true;
                });
            }, comparacao, true, depois => ExibirEtapaOtimizacao(depois ? 94d : 4d,
                depois ? "Medição final" : "Medição inicial",
                depois ? "Comparando CPU, RAM e espaço em disco." : "Medindo CPU, RAM e espaço em disco."));
            // `ShowDialog` blocks this handler until the progress window is closed. The field is
            // then cleared in case the completion callback has not cleared it yet.
            execucaoJanela.Janela.ShowDialog();
            execucaoJanela = null;
        }

        /// <summary>
        /// PC Fast's CPU step does what ExecucaoOtimizacao.AplicarEnergia does, which falls back to
        /// the built-in rules when detection failed and left analise null.
        /// </summary>
        private void AperfeicoarEnergia(Action<string> log, AnalisePc analise, List<ComparacaoAjuste> comparacao)
        {
            new ExecucaoOtimizacao { painel = this, analise = analise }.AplicarEnergia(log);
        }

        /// <summary>
        /// Reuses the adapters the detection step read, and only queries the system when it failed.
        /// </summary>
        private void AplicarSelecaoGpu(Action<string> log, AnalisePc analise, List<ComparacaoAjuste> comparacao)
        {
            AplicarGpuConhecida(analise == null ? Sistema.Gpus() : analise.Hardware.Placas, log);
        }

        /// <summary>
        /// Applies the "Jogos" category through the same path as the other category steps, passing
        /// on the shared comparison list.
        /// </summary>
        private void ConfigurarRecursosJogos(Action<string> log, List<ComparacaoAjuste> comparacao)
        {
            ConfigurarCategoria("Jogos", log, comparacao);
        }

        /// <summary>
        /// Touches controls directly, so it must run on the UI thread. Calls from inside operations
        /// go through `NaInterface`. The window receives the raw "state · description" text, while
        /// the panel labels pass each part through `Idioma.Texto`. The percent label uses N0
        /// formatting, so a value such as 3.5 is shown as a whole number.
        /// </summary>
        private void ExibirEtapaOtimizacao(double progresso, string estado, string descricao)
        {
            if (execucaoJanela != null)
            {
                execucaoJanela.Atualizar(progresso, estado + " · " + descricao);
            }
            Obter<ProgressBar>("ProgressoOtimizacao").Value = progresso;
            Obter<TextBlock>("EstadoOtimizacao").Text = Idioma.Texto(estado);
            Obter<TextBlock>("PercentualOtimizacao").Text = progresso.ToString("N0", Cultura) + "%";
            Obter<TextBlock>("EtapaOtimizacao").Text = Idioma.Texto(descricao);
        }

        /// <summary>
        /// Applies the "Visual" and "Explorador" categories in turn. Only
        /// `InvalidOperationException` is caught per category. Any other exception type leaves the
        /// loop, skipping the remaining category and the diagnosis.
        /// </summary>
        private void AplicarSistemaLeve()
        {
            List<ComparacaoAjuste> comparacao = new List<ComparacaoAjuste>();
            ExecutarOperacao("Reduzir efeitos do Windows", log =>
            {
                int falhas = 0;
                foreach (string categoria in new[] { "Visual", "Explorador" })
                {
                    try
                    {
                        ConfigurarCategoria(categoria, log, comparacao);
                    }
                    catch (InvalidOperationException erro)
                    {
                        falhas++;
                        log(erro.Message);
                    }
                }
                // The diagnosis runs even when a category failed. The throw comes after it, so the
                // operation ends as "Falha" while the after-measurement and comparison are still
                // shown.
                DiagnosticarSistema(log);
                if (falhas > 0)
                {
                    throw new InvalidOperationException("Alguns ajustes precisam de revisão. Confira o histórico.");
                }
            }, null, comparacao, true, null);
        }

        /// <summary>
        /// Reads current resources once and turns them into three summary texts: hardware, RAM and
        /// disk. The texts go to the panel and the log.
        /// </summary>
        private void DiagnosticarSistema(Action<string> log)
        {
            Leitura leitura = MonitorSistema.LerRecursos();
            // The core count and total RAM decide the text shown below. `limitado` selects the
            // 6-second message, otherwise the 2-second one.
            bool limitado = HardwarePc.RecursosLimitados(Environment.ProcessorCount, leitura.RamTotal);
            // If either RAM figure is null, the unavailable text is used. Otherwise, for example,
            // 16 GiB at 85% in use adds the high-usage advice, because 85 ≥ 80.
            string ram = leitura.RamTotal == null || leitura.Ram == null ? "Uso de memória indisponível."
                : string.Format(Cultura, "{0:N1} GiB de RAM · {1:N0}% em uso. {2}", leitura.RamTotal, leitura.Ram,
                    leitura.Ram >= 80 ? "Uso elevado agora. Revise os aplicativos abertos." : "Revise os aplicativos se notar lentidão.");
            string disco = leitura.DiscoLivre == null
                ? "Espaço livre indisponível."
                : string.Format(Cultura, "{0:N1} GiB livres em {1}. {2}", leitura.DiscoLivre, leitura.Unidade,
                    leitura.DiscoLivre < 10 || leitura.Disco >= 90 ? "Pouco espaço disponível. Analise os temporários." : "Você pode revisar os temporários antigos.");
            string hardware = limitado
                ? "Hardware com poucos recursos. O Hyper atualiza o monitor a cada 6 segundos nas telas de Início e Memória."
                : "O Hyper atualiza o monitor a cada 2 segundos nas telas de Início e Memória.";
            // The labels are set on the UI thread, then the same three texts are logged in the
            // order hardware, RAM, disk.
            NaInterface(() =>
            {
                Obter<TextBlock>("ResumoSistema").Text = hardware;
                Obter<TextBlock>("ResumoRamSistema").Text = ram;
                Obter<TextBlock>("ResumoDiscoSistema").Text = disco;
            });
            log(hardware);
            log(ram);
            log(disco);
        }

        private void LerEntrada()
        {
            ExecutarOperacao("Ler preferências de mouse e teclado", log =>
            {
                // `PreencherEntrada` both fills the controls and stores the baseline that
                // `AplicarEntrada` requires.
                PreencherEntrada(entradaWindows.Ler());
                log("Valores atuais do Windows carregados.");
            });
        }

        /// <summary>
        /// Expects at least seven entries. Index 2 drives the acceleration box, 3 the mouse speed,
        /// 4 the keyboard delay index and 5 the repeat rate. Only bit 0 of index 6 drives the
        /// filter box.
        /// </summary>
        private void PreencherEntrada(uint[] valores)
        {
            NaInterface(() =>
            {
                // Keeps a copy as the baseline, so entries and bits the UI does not show can be
                // written back unchanged. Later changes to the caller's array do not affect it.
                entradaCarregada = (uint[])valores.Clone();
                Obter<CheckBox>("AceleracaoMouse").IsChecked = valores[2] != 0;
                Obter<Slider>("VelocidadeMouse").Value = valores[3];
                Obter<ComboBox>("AtrasoTeclado").SelectedIndex = (int)valores[4];
                Obter<Slider>("TaxaTeclado").Value = valores[5];
                Obter<CheckBox>("FiltroTeclado").IsChecked = (valores[6] & 1) != 0;
            });
        }

        /// <summary>
        /// Starts from the loaded baseline and overwrites only the entries the controls represent.
        /// It refuses to run until values have been read at least once.
        /// </summary>
        private void AplicarEntrada()
        {
            if (entradaCarregada == null)
            {
                MostrarMensagem("Carregue os valores atuais de mouse e teclado.");
                return;
            }

            uint[] valores = (uint[])entradaCarregada.Clone();
            bool aceleracao = Obter<CheckBox>("AceleracaoMouse").IsChecked == true;
            // If acceleration is on, a nonzero baseline value is kept: 2 stays 2 and 0 becomes 1.
            // If it is off, the value is set to 0.
            valores[2] = aceleracao ? (valores[2] == 0 ? 1 : valores[2]) : 0;
            // Indices 0 and 1 get 6 and 10 only when acceleration is on and both are zero. Any
            // existing nonzero pair is kept.
            if (aceleracao && valores[0] == 0 && valores[1] == 0)
            {
                valores[0] = 6u;
                valores[1] = 10u;
            }
            // The casts drop any fraction of the slider value. For example, 10.7 becomes 10.
            valores[3] = (uint)Obter<Slider>("VelocidadeMouse").Value;
            valores[4] = (uint)Obter<ComboBox>("AtrasoTeclado").SelectedIndex;
            valores[5] = (uint)Obter<Slider>("TaxaTeclado").Value;
            // Sets or clears only bit 0. For example, 3 with the box unchecked becomes 2, and
            // other bits are preserved.
            valores[6] = Obter<CheckBox>("FiltroTeclado").IsChecked == true ? valores[6] | 1u : valores[6] & ~1u;

            ExecutarOperacao("Configurar mouse e teclado", log =>
            {
                log("Aplicando preferências pela API do Windows · SystemParametersInfo");
                EditorEntrada().Aplicar(valores, log);
                // Rereads Windows after applying, so the controls and the baseline show what was
                // actually stored.
                PreencherEntrada(entradaWindows.Ler());
            });
        }

        /// <summary>
        /// Builds a new configurator on each call, over the panel's `consultaEnergia`,
        /// `registroEnergia` and `comandos` fields.
        /// </summary>
        private ConfiguradorEnergia EditorEnergia()
        {
            return new ConfiguradorEnergia(consultaEnergia, registroEnergia, comandos);
        }

        private void CarregarPlanos()
        {
            ExecutarOperacao("Ler planos de energia", log =>
            {
                PlanoDisponivel[] lidos = consultaEnergia.Listar();
                Guid ativo = consultaEnergia.Atual();
                // Renames certain listed plans to one common name so the grouping below merges
                // them into a single entry.
                foreach (PlanoDisponivel plano in lidos)
                {
                    if (plano.Nome == "Ralrazo Control" || plano.Nome == "SelviTec - Personalizado" || plano.Nome == "SelviTec - Personalizado")
                    {
                        plano.Nome = "SelviTec - Auto desempenho";
                    }
                }
                // Keeps one plan per name, preferring the active plan within each group and
                // otherwise the first listed. For example, two plans with the same name, where the
                // second is active, leave only the second.
                PlanoDisponivel[] planos = lidos.GroupBy(plano => plano.Nome)
                    .Select(grupo => grupo.FirstOrDefault(plano => plano.Id == ativo) ?? grupo.First())
                    .ToArray();
                NaInterface(() =>
                {
                    ComboBox combo = Obter<ComboBox>("PlanoBase");
                    combo.ItemsSource = planos;
                    combo.SelectedItem = planos.FirstOrDefault(plano => plano.Id == ativo);
                    // If the active plan is not in the merged list, its GUID text is shown as the
                    // name.
                    Obter<TextBlock>("EstadoEnergia").Text = "Plano ativo · " + (planos.FirstOrDefault(plano => plano.Id == ativo) ?? new PlanoDisponivel { Nome = ativo.ToString() }).Nome;
                    planosCarregados = true;
                });
                // Loads the values of the active plan, not of whatever the combo box may later
                // select.
                CarregarValoresPlano(ativo);
                log(planos.Length + " planos disponíveis. Valores do plano ativo carregados.");
            });
        }

        private void LerPlanoSelecionado()
        {
            // The plan is read on the UI thread before the operation starts, and the lambda
            // captures it.
            PlanoDisponivel plano = Obter<ComboBox>("PlanoBase").SelectedItem as PlanoDisponivel;
            if (plano == null)
            {
                MostrarMensagem("Carregue e selecione um plano-base.");
                return;
            }
            ExecutarOperacao("Ler valores do plano", log =>
            {
                CarregarValoresPlano(plano.Id);
                log("Valores carregados · " + plano.Nome);
            });
        }

        private void CarregarValoresPlano(Guid id)
        {
            // Reads one index per entry of `ConfiguracaoEnergia().Valores()`, in order. Entry i is
            // shown in `camposEnergia[i]`, so the field list must have at least as many entries.
            uint[] valores = new ConfiguracaoEnergia().Valores().Select(valor => consultaEnergia.LerIndice(id, valor)).ToArray();
            NaInterface(() =>
            {
                for (int indice = 0; indice < valores.Length; indice++)
                {
                    // Positions where i % 4 is 2 or 3 (indices 2, 3, 6, 7) are divided by 60 for
                    // display, matching the ×60 in `AplicarEnergia`. For example, 600 shows as
                    // "10". Integer division drops remainders, so 90 shows as 1.
                    Obter<TextBox>(camposEnergia[indice]).Text = (indice % 4 >= 2 ? valores[indice] / 60 : valores[indice]).ToString(CultureInfo.InvariantCulture);
                }
            });
        }

        /// <summary>
        /// Parsing and validation run on the UI thread before any operation starts. Every exception
        /// raised here, including overflow and validation errors, is shown as a message and nothing
        /// is applied.
        /// </summary>
        private void AplicarEnergia()
        {
            try
            {
                PlanoDisponivel plano = Obter<ComboBox>("PlanoBase").SelectedItem as PlanoDisponivel;
                if (plano == null)
                {
                    throw new InvalidOperationException("Carregue e selecione um plano-base.");
                }
                uint[] valores = camposEnergia.Select(campo =>
                {
                    uint valor;
                    // `NumberStyles.None` accepts digits only, after trimming. Text such as "-1",
                    // "1.5", "1,000" or an empty field is rejected.
                    if (!uint.TryParse(Obter<TextBox>(campo).Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out valor))
                    {
                        throw new InvalidOperationException("Preencha os campos com números inteiros.");
                    }
                    return valor;
                }).ToArray();
                // The checked multiplications throw `OverflowException` above 71582788 minutes.
                // For example, 71582789 × 60 exceeds `uint.MaxValue`.
                ConfiguracaoEnergia configuracao = new ConfiguracaoEnergia
                {
                    MinAC = valores[0], MaxAC = valores[1], TelaAC = checked(valores[2] * 60), SonoAC = checked(valores[3] * 60),
                    MinDC = valores[4], MaxDC = valores[5], TelaDC = checked(valores[6] * 60), SonoDC = checked(valores[7] * 60)
                };
                configuracao.Validar();
                ExecutarOperacao("Configurar energia", log =>
                {
                    EditorEnergia().Aplicar(plano.Id, configuracao, log);
                    planosCarregados = false;
                    NaInterface(() => Obter<TextBlock>("EstadoEnergia").Text = "Plano ativo · SelviTec - Auto desempenho");
                });
            }
            catch (Exception erro)
            {
                MostrarMensagem(erro.Message);
            }
        }

        private void ReduzirMemoriaSelecionada()
        {
            if (executando)
            {
                MostrarMensagem("Aguarde a operação atual terminar.");
                return;
            }

            // The default dialog button below is No, so pressing Enter cancels.
            AplicativoAberto[] lista = (Obter<ItemsControl>("Aplicativos").ItemsSource as IEnumerable<AplicativoAberto> ?? Enumerable.Empty<AplicativoAberto>()).Where(item => item.Selecionado).ToArray();
            if (lista.Length == 0)
            {
                MostrarMensagem("Marque os aplicativos que deseja ajustar.");
                return;
            }
            if (MessageBox.Show(
                Janela,
                "Reduzir a memória residente dos aplicativos selecionados? O Windows pode recarregar dados e o app pode ficar mais lento temporariamente.",
                "Hyper · Memória",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            // Each app is handled in its own try block. `AtualizarApps` runs as the completion
            // callback to reread the list.
            ExecutarOperacao("Reduzir memória dos aplicativos", log =>
            {
                foreach (AplicativoAberto item in lista)
                {
                    try
                    {
                        log(item.ReduzirMemoria(false));
                    }
                    catch (Exception erro)
                    {
                        log(item.Nome + " · " + erro.Message);
                    }
                }
            }, AtualizarApps, null, true);
        }

        private void OperarServico(bool iniciar)
        {
            if (executando)
            {
                MostrarMensagem("Aguarde a operação atual terminar.");
                return;
            }

            // `Detalhe` is used as the service name for the controller, and `Titulo` only in
            // messages.
            InfoSistema item = Obter<ListBox>("ListaServicos").SelectedItem as InfoSistema;
            if (item == null)
            {
                MostrarMensagem("Selecione um serviço na lista.");
                return;
            }
            string acao = iniciar ? "Iniciar" : "Parar";
            if (MessageBox.Show(Janela, acao + " o serviço " + item.Titulo + "? Isso pode afetar o recurso associado ao serviço.",
                "Hyper · Serviço selecionado", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            ExecutarOperacao(acao + " serviço", log =>
            {
                using (ServiceController servico = new ServiceController(item.Detalhe))
                {
                    ServiceControllerStatus desejado = iniciar ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                    // If the service is already in the requested state, the method logs and
                    // returns without sending a command or waiting.
                    if (servico.Status == desejado)
                    {
                        log("O serviço já está no estado solicitado.");
                        return;
                    }
                    if (iniciar)
                    {
                        servico.Start();
                    }
                    else
                    {
                        // Reads every dependent's status, disposing each controller after use. Any
                        // dependent not fully Stopped, including one paused or still stopping,
                        // blocks the stop.
                        bool dependenteAtivo = false;
                        foreach (ServiceController dependente in servico.DependentServices)
                        {
                            using (dependente)
                            {
                                dependenteAtivo |= dependente.Status != ServiceControllerStatus.Stopped;
                            }
                        }
                        if (dependenteAtivo)
                        {
                            throw new InvalidOperationException("Existem serviços dependentes em execução. Revise a dependência antes de parar este serviço.");
                        }
                        // The `CanStop` check comes after the dependent check, so a running
                        // dependent is reported first.
                        if (!servico.CanStop)
                        {
                            throw new InvalidOperationException("O Windows não permite parar este serviço.");
                        }
                        servico.Stop();
                    }
                    // If the state is not reached within 20 seconds, this throws
                    // System.ServiceProcess.TimeoutException. ExecutarOperacao reports that as a
                    // failure and still refreshes the service list.
                    servico.WaitForStatus(desejado, TimeSpan.FromSeconds(20));
                    log(item.Titulo + " · Estado confirmado · " + desejado);
                }
            }, () => AtualizarInventario("Servicos"));
        }

        private void LerLimpeza(bool recuperacao)
        {
            ExecutarOperacao(recuperacao ? "Ler recuperação" : "Analisar temporários", log =>
            {
                // Recovery mode lists the recovery area. Otherwise the temporary files are
                // analysed, with the log receiving the analysis messages.
                ArquivoLimpeza[] itens = recuperacao ? limpeza.Recuperaveis() : limpeza.Analisar(log);
                ExibirArquivos(itens, recuperacao);
                log(itens.Length + " arquivos listados.");
            });
        }

        /// <summary>
        /// Deletes every analysed item until the panel reports `fechada`. Files that fail are kept
        /// aside. Only the first 12 failures are logged, but the summary counts all of them: 20
        /// failures log 12 lines and report 20 ignored.
        /// </summary>
        private void LimparTemporariosAutomaticamente(Action<string> log)
        {
            ArquivoLimpeza[] itens = limpeza.Analisar(log);
            int removidos = 0;
            long bytes = 0;
            List<ArquivoLimpeza> ignorados = new List<ArquivoLimpeza>();
            foreach (ArquivoLimpeza item in itens)
            {
                if (fechada)
                {
                    break;
                }
                try
                {
                    limpeza.Excluir(item);
                    removidos++;
                    // Freed space is the sum of the lengths recorded at analysis, not a new
                    // reading of the disk.
                    bytes += item.Comprimento;
                }
                catch (Exception erro)
                {
                    ignorados.Add(item);
                    if (ignorados.Count <= 12)
                    {
                        log("Ignorado · " + item.Nome + " · " + erro.Message);
                    }
                }
            }
            // After the run, the cleanup list shows only the files that could not be removed.
            ExibirArquivos(ignorados.ToArray(), false);
            string resumo = string.Format(
                Cultura,
                "Temporários · {0} removidos · {1:N2} MiB em arquivos · {2} ignorados",
                removidos,
                bytes / 1024d / 1024d,
                ignorados.Count);
            log(resumo);
            NaInterface(() =>
            {
                Obter<TextBlock>("ResumoTemporariosOtimizacao").Text = resumo;
                Obter<TextBlock>("ResumoLimpeza").Text = resumo;
            });
            if (ignorados.Count > 0)
            {
                log("Arquivos em uso, modificados ou sem permissão podem ficar para a próxima análise.");
            }
        }
        /// <summary>
        /// Replaces `arquivosLimpeza`, the list `AlterarArquivos` selects from, with a single kind
        /// of file. It enables Move for temporary files and Restore for the recovery area. The
        /// 7-day and 2000-item text is only a label here.
        /// </summary>
        private void ExibirArquivos(ArquivoLimpeza[] itens, bool recuperacao)
        {
            NaInterface(() =>
            {
                arquivosLimpeza = itens;
                Obter<TextBlock>("TemporariosInicio").Text = (itens.Sum(item => item.Comprimento) / 1024d / 1024d)
                    .ToString("N1", Cultura) + " MiB encontrados";
                Obter<ItemsControl>("ArquivosLimpeza").ItemsSource = itens;
                Obter<TextBlock>("ResumoLimpeza").Text = string.Format(
                    Cultura,
                    "{0} arquivos · {1:N1} MiB · {2}",
                    itens.Length,
                    itens.Sum(item => item.Comprimento) / 1024d / 1024d,
                    recuperacao ? "Área de recuperação" : "Temporários com mais de 7 dias · até 2000 itens por análise");
                Obter<Button>("MoverArquivos").IsEnabled = !recuperacao;
                Obter<Button>("RestaurarArquivos").IsEnabled = recuperacao;
            });
        }

        private void AlterarArquivos(string acao, Action<ArquivoLimpeza> alterar, bool definitivo)
        {
            if (executando)
            {
                MostrarMensagem("Aguarde a operação atual terminar.");
                return;
            }
            // Selection comes from the list last set by `ExibirArquivos`.
            ArquivoLimpeza[] lista = arquivosLimpeza.Where(item => item.Selecionado).ToArray();
            if (lista.Length == 0)
            {
                MostrarMensagem("Marque os arquivos da operação.");
                return;
            }
            // `definitivo` selects the warning text and is also passed as the last argument to
            // `ExecutarOperacao`.
            string aviso = definitivo ? "Exclusão definitiva. Os arquivos serão removidos do disco." : "Confira os arquivos selecionados antes de continuar.";
            if (MessageBox.Show(Janela, acao + " · " + lista.Length + " arquivos?\n\n" + aviso,
                "Hyper · Arquivos", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            // The first selected item decides which list to reload. This works because
            // `ExibirArquivos` shows only one kind of file at a time.
            bool recuperacao = lista[0].Recuperacao;
            ExecutarOperacao(acao, log =>
            {
                int sucesso = 0;
                int falhas = 0;
                foreach (ArquivoLimpeza item in lista)
                {
                    try
                    {
                        alterar(item);
                        sucesso++;
                        log(item.Nome + " · Concluído");
                    }
                    catch (Exception erro)
                    {
                        falhas++;
                        log(item.Nome + " · " + erro.Message);
                    }
                }
                // Reloads the same kind of list so that processed files disappear. The temporary
                // analysis runs with a null log.
                ExibirArquivos(recuperacao ? limpeza.Recuperaveis() : limpeza.Analisar(null), recuperacao);
                log("Arquivos concluídos · " + sucesso + " · Falhas · " + falhas);
            }, null, null, definitivo);
        }

        /// <summary>
        /// Announces the measurement in the log, status label and message area, then takes a
        /// reading. On failure it logs the reason and returns null.
        /// </summary>
        private Leitura MedirParaComparacao(string titulo, string fase)
        {
            string progresso = titulo + " · Medindo recursos " + fase + " (3 s)…";
            Registrar(progresso);
            NaInterface(() =>
            {
                Obter<TextBlock>("EstadoOperacao").Text = progresso;
                MostrarMensagem(progresso);
            });
            try
            {
                return MonitorSistema.MedirRecursos();
            }
            catch (Exception erro)
            {
                Registrar("Não foi possível medir recursos " + fase + " · " + erro.Message);
                return null;
            }
        }

        /// <summary>
        /// Touches controls directly, so it must run on the UI thread. An empty comparison result
        /// produces the "could not finish both measurements" text. Each row is also logged, and the
        /// measurements tab is then selected.
        /// </summary>
        private void ExibirMedicoes(string titulo, Leitura antes, Leitura depois)
        {
            ComparacaoRecurso[] linhas = CompararRecursos(antes, depois);
            Obter<TextBlock>("ResumoMedicoes").Text = titulo + (linhas.Length == 0
                ? " · Não foi possível concluir as duas medições."
                : " · Médias de 3 s para CPU e RAM. Use a mesma carga ao comparar.");
            Obter<ItemsControl>("ListaMedicoes").ItemsSource = linhas;
            foreach (ComparacaoRecurso linha in linhas)
            {
                Registrar(linha.Titulo + " · " + linha.Antes + " → " + linha.Depois + " · " + linha.Diferenca);
            }
            Obter<TabControl>("AbasExecucao").SelectedItem = Obter<TabItem>("AbaMedicoes");
        }
    }
}
