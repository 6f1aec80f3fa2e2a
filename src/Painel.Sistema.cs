/*
 * Backs the system, maintenance and app-catalog pages of the panel. It wires buttons to inventory
 * readers, Windows command-line tools and WinGet, and compares resource readings taken before and
 * after an operation. Long work goes through ExecutarOperacao with a log callback, and each entry
 * point first refuses to start while `executando` is set. Registrar and NaInterface move log lines
 * and actions onto the window's dispatcher, and both do nothing once `fechada` is set. Pages are
 * built in code by NovaPagina and filled with rows from NovoTexto, NovoBotao and NovoCartao.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Automation;
using System.Windows.Data;
using System.Windows.Resources;
using System.Windows.Threading;

namespace SelviTec
{
    internal sealed partial class Painel
    {
        /// <summary>
        /// Builds three rows (CPU, RAM and free disk) from two readings, and returns an empty array
        /// if either reading is null. A missing value on either side becomes null, so the row is
        /// still produced without that figure. RAM is Ram × RamTotal × 10.24, which is the same as
        /// dividing by 100 and multiplying by 1024. For example, Ram 50 and RamTotal 16 gives 8192.
        /// </summary>
        internal static ComparacaoRecurso[] CompararRecursos(Leitura antes, Leitura depois)
        {
            if (antes == null || depois == null)
                return new ComparacaoRecurso[0];
            // Free disk is compared only when both readings name the same drive, ignoring case. An
            // empty or null unit on the first reading counts as no match, and both disk values are
            // then passed as null.
            bool mesmaUnidade = !string.IsNullOrEmpty(antes.Unidade) &&
                string.Equals(antes.Unidade, depois.Unidade, StringComparison.OrdinalIgnoreCase);
            return new ComparacaoRecurso[]
            {
                new ComparacaoRecurso("CPU em uso", antes.Cpu, depois.Cpu, "%", " p.p.", true, 1),
                new ComparacaoRecurso("RAM em uso",
                    antes.Ram.HasValue && antes.RamTotal.HasValue ? antes.Ram.Value * antes.RamTotal.Value * 10.24 : (double?)null,
                    depois.Ram.HasValue && depois.RamTotal.HasValue ? depois.Ram.Value * depois.RamTotal.Value * 10.24 : (double?)null,
                    " MiB", " MiB", true, 1),
                new ComparacaoRecurso(mesmaUnidade ? "Disco livre · " + depois.Unidade : "Disco livre",
                    mesmaUnidade ? antes.DiscoLivre : null,
                    mesmaUnidade ? depois.DiscoLivre : null,
                    " GiB", " MiB", false, 1024)
            };
        }

        /// <summary>
        /// The summary counts the entries flagged Mudou against the total. An empty list shows a
        /// fixed message instead of "0 de 0". OrderByDescending on a bool puts changed entries
        /// first and keeps the original order within each group. The tab then switches to the
        /// comparison view.
        /// </summary>
        private void ExibirComparacao(string titulo, List<ComparacaoAjuste> comparacao)
        {
            int mudou = comparacao.Count(delegate (ComparacaoAjuste item) { return item.Mudou; });
            Obter<TextBlock>("ResumoComparacao").Text = comparacao.Count == 0
                ? "Nenhuma preferência confirmada. Confira o histórico da execução."
                : string.Format(Cultura, "{0} · {1} de {2} preferências conferidas mudaram.", titulo, mudou, comparacao.Count);
            Obter<ItemsControl>("ListaComparacao").ItemsSource =
                comparacao.OrderByDescending(delegate (ComparacaoAjuste item) { return item.Mudou; }).ToArray();
            Obter<TabControl>("AbasExecucao").SelectedItem = Obter<TabItem>("AbaComparacao");
        }

        /// <summary>
        /// Runs the action synchronously on the UI thread, so the caller blocks until it finishes.
        /// Once the window is closed, the action is dropped silently.
        /// </summary>
        private void NaInterface(Action acao)
        {
            if (!fechada)
                Janela.Dispatcher.Invoke(acao);
        }

        /// <summary>
        /// Queues the log line asynchronously, so worker threads never wait on the UI. `fechada` is
        /// checked again inside the callback because the window may close between queueing and
        /// running.
        /// </summary>
        private void Registrar(string texto)
        {
            if (fechada)
                return;
            Janela.Dispatcher.BeginInvoke(new Action(delegate
            {
                if (fechada)
                    return;
                TextBox log = Obter<TextBox>("LogOperacoes");
                if (execucaoJanela != null)
                    execucaoJanela.Registrar(texto);
                log.AppendText(DateTime.Now.ToString("HH:mm:ss", Cultura) + "  " + Idioma.Texto(texto) + Environment.NewLine);
                // Keeps the log bounded. Once it passes 100,000 characters, only the last 80,000
                // are kept. For example, 100,050 characters drop the oldest 20,050.
                if (log.Text.Length > 100000)
                    log.Text = log.Text.Substring(log.Text.Length - 80000);
                log.ScrollToEnd();
            }));
        }

        /// <summary>
        /// Skips the 160 ms fade from 0.8 to full opacity when resources are limited, when effects
        /// are off, or when Windows has client-area animation disabled.
        /// </summary>
        private void AnimarPagina(string destino)
        {
            if (recursosLimitados || !efeitosHyper || !SystemParameters.ClientAreaAnimation)
                return;
            Obter<StackPanel>(destino).BeginAnimation(UIElement.OpacityProperty,
                new DoubleAnimation(0.8, 1, TimeSpan.FromMilliseconds(160)));
        }

        /// <summary>
        /// Fills the four tweak lists by filtering `ajustes` on an exact Grupo string. Any row
        /// whose group matches none of them appears on no list here.
        /// </summary>
        private void ConfigurarPaginasSistema()
        {
            Obter<ItemsControl>("ListaAparencia").ItemsSource = ajustes.Where(delegate (LinhaAjuste item) { return item.Grupo == "Visual"; }).ToArray();
            Obter<ItemsControl>("ListaExplorador").ItemsSource = ajustes.Where(delegate (LinhaAjuste item) { return item.Grupo == "Explorador"; }).ToArray();
            Obter<ItemsControl>("ListaPrivacidade").ItemsSource = ajustes.Where(delegate (LinhaAjuste item) { return item.Grupo == "Privacidade"; }).ToArray();
            Obter<ItemsControl>("ListaJogos").ItemsSource = ajustes.Where(delegate (LinhaAjuste item) { return item.Grupo == "Jogos"; }).ToArray();
            // Shortcut targets mix ms-settings URIs, the Task Manager executable in the system
            // directory, and selvitec: addresses that are handled elsewhere in the panel.
            Obter<ItemsControl>("AtalhosJogos").ItemsSource = new[]
            {
                new Atalho("\uE945", "Energia para jogar", "Configure CPU, tela e suspensão no SelviTec.", "ms-settings:powersleep"),
                new Atalho("\uE950", "Preparar memória", "Confira os aplicativos abertos e o uso de RAM.", Path.Combine(Environment.SystemDirectory, "Taskmgr.exe")),
                new Atalho("\uE968", "Diagnóstico de rede", "Confira adaptadores, conectividade e cache DNS.", "ms-settings:network"),
                new Atalho("\uE765", "Mouse e teclado", "Configure precisão, repetição e filtros de entrada.", "selvitec:entrada"),
                new Atalho("\uE7F4", "GPU AMD e NVIDIA", "Detecte sua placa e priorize a GPU para cada jogo.", "selvitec:gpu")
            };
            // Each key in `leitores` is both the page name passed to AtualizarInventario and the
            // suffix of its refresh button, so "Rede" binds the button "AtualizarRede".
            leitores["Processos"] = delegate { return Sistema.Processos(); };
            leitores["Inicializacao"] = delegate { return Inicializacao.Listar(); };
            leitores["Servicos"] = delegate { return Sistema.Servicos(); };
            leitores["Armazenamento"] = delegate { return Sistema.Discos(); };
            leitores["Rede"] = delegate { return Sistema.Rede(); };
            foreach (string destino in leitores.Keys)
            {
                // The local copy gives each click handler its own page name rather than a shared
                // loop variable.
                string pagina = destino;
                Clique("Atualizar" + pagina, delegate { AtualizarInventario(pagina); });
            }
            Clique("GerenciarProcessos", delegate { Navegar("Memoria"); });
            Clique("GerenciarServicos", delegate { OperarServico(true); });
            Clique("PararServico", delegate { OperarServico(false); });
            Clique("LimpezaDisco", delegate { LerLimpeza(false); });
            Clique("SensorArmazenamento", delegate { LerLimpeza(true); });
            Clique("GerenciarRede", delegate
            {
                // The network button does not open a manager. It runs `ipconfig /all` through the
                // shared command runner and logs the output.
                ExecutarOperacao("Diagnóstico de rede", delegate (Action<string> log) { comandos.Executar("ipconfig.exe", "/all", log); });
            });
        }

        /// <summary>
        /// Only pages registered in `leitores` are refreshed. Other page names are ignored.
        /// </summary>
        private void AtualizarPaginaSistema(string destino)
        {
            if (leitores.ContainsKey(destino))
                AtualizarInventario(destino);
        }

        /// <summary>
        /// Asks for confirmation with No as the default. Any exception from Inicializacao.Alterar
        /// is shown to the user instead of propagating. The startup list is re-read after both
        /// success and failure, but not when the user cancels.
        /// </summary>
        private void AlterarInicializacao(EntradaInicializacao item, bool restaurar)
        {
            if (executando)
            {
                MostrarMensagem("Aguarde a operação atual terminar.");
                return;
            }
            string acao = restaurar ? "Restaurar" : "Desativar";
            if (MessageBox.Show(Janela, acao + " a inicialização automática de " + item.Titulo + "?",
                "SelviTec · Inicialização", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            try
            {
                Inicializacao.Alterar(item, restaurar);
                MostrarMensagem(item.Titulo + (restaurar ? " · Entrada original restaurada." : " · Entrada removida da inicialização. Cópia salva para restaurar."));
            }
            catch (Exception erro)
            {
                MostrarMensagem(item.Titulo + " · " + erro.Message);
            }
            AtualizarInventario("Inicializacao");
        }

        private void ConfigurarCentral()
        {
            Clique("VerManutencao", delegate { Navegar("Manutencao"); });
            Clique("VerDesempenho", delegate { Navegar("Desempenho"); });
            Clique("VerCatalogo", delegate { Navegar("Catalogo"); });
            Clique("ManutAdmin", AbrirComoAdministrador);
            // The three flags are files, image and disk, in that order. The review button runs all
            // three, and each other button runs one.
            Clique("ManutRevisao", delegate { ExecutarVerificacoes(true, true, true); });
            Clique("ManutArquivos", delegate { ExecutarVerificacoes(true, false, false); });
            Clique("ManutImagem", delegate { ExecutarVerificacoes(false, true, false); });
            Clique("ManutDisco", delegate { ExecutarVerificacoes(false, false, true); });
            Clique("ManutDns", delegate
            {
                ExecutarOperacao("Limpar cache DNS", delegate (Action<string> log) { comandos.Executar("ipconfig.exe", "/flushdns", log); });
            });
            // Navigates first so the cleanup reading runs with the storage page already showing.
            Clique("ManutLimpeza", delegate { Navegar("Armazenamento"); LerLimpeza(false); });
            Clique("ManutInicializacao", delegate { Navegar("Inicializacao"); });
            // The second field is the WinGet package id passed to `--id ... --exact`, so it must
            // match the id in the WinGet source exactly.
            AppCatalogo[] apps =
            {
                new AppCatalogo("Google Chrome", "Google.Chrome", "Navegadores", "CH"),
                new AppCatalogo("Mozilla Firefox", "Mozilla.Firefox", "Navegadores", "FX"),
                new AppCatalogo("Brave", "Brave.Brave", "Navegadores", "BR"),
                new AppCatalogo("Discord", "Discord.Discord", "Comunicação", "DC"),
                new AppCatalogo("Telegram", "Telegram.TelegramDesktop", "Comunicação", "TG"),
                new AppCatalogo("OBS Studio", "OBSProject.OBSStudio", "Multimídia", "OB"),
                new AppCatalogo("VLC", "VideoLAN.VLC", "Multimídia", "VL"),
                new AppCatalogo("Audacity", "Audacity.Audacity", "Multimídia", "AU"),
                new AppCatalogo("Steam", "Valve.Steam", "Jogos", "ST"),
                new AppCatalogo("Epic Games Launcher", "EpicGames.EpicGamesLauncher", "Jogos", "EP"),
                new AppCatalogo("7-Zip", "7zip.7zip", "Utilitários", "7Z"),
                new AppCatalogo("PowerToys", "Microsoft.PowerToys", "Utilitários", "PT"),
                new AppCatalogo("LibreOffice", "TheDocumentFoundation.LibreOffice", "Utilitários", "LO"),
                new AppCatalogo("SumatraPDF", "SumatraPDF.SumatraPDF", "Utilitários", "SP"),
                new AppCatalogo("Visual Studio Code", "Microsoft.VisualStudioCode", "Desenvolvimento", "VS"),
                new AppCatalogo("Git", "Git.Git", "Desenvolvimento", "GT"),
                new AppCatalogo("Notepad++", "Notepad++.Notepad++", "Desenvolvimento", "NP")
            };
            Obter<ItemsControl>("ListaCatalogo").ItemsSource = apps;
            TextBox busca = Obter<TextBox>("BuscaCatalogo");
            ComboBox categoria = Obter<ComboBox>("CategoriaCatalogo");
            categoria.ItemsSource = new[] { "Todos", "Selecionados" }.Concat(
                apps.Select(delegate (AppCatalogo app) { return app.Categoria; }).Distinct());
            categoria.SelectedIndex = 0;
            // The filter is attached to the array's default view, which is the same view the
            // catalog ItemsControl shows. Setting it here therefore filters the visible list.
            ICollectionView vista = CollectionViewSource.GetDefaultView(apps);
            vista.Filter = delegate (object item)
            {
                AppCatalogo app = (AppCatalogo)item;
                // The category and search text are read each time the filter runs, so it always
                // reflects the current controls and needs no captured state.
                string grupo = categoria.SelectedItem as string;
                string termo = busca.Text.Trim();
                // A null category lets every app through. "Selecionados" keeps only checked apps,
                // and any other value must equal the app's category. The name match ignores case
                // and accents under Cultura, the interface culture. The id match is ordinal and ignores
                // only case.
                return (grupo == null || grupo == "Todos" || grupo == app.Categoria ||
                        (grupo == "Selecionados" && app.Selecionado)) &&
                    (Cultura.CompareInfo.IndexOf(app.Nome, termo,
                        CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0 ||
                     app.Id.IndexOf(termo, StringComparison.OrdinalIgnoreCase) >= 0);
            };
            // Re-runs the filter and shows the "no results" text whenever the filtered view is
            // empty.
            Action filtrar = delegate
            {
                vista.Refresh();
                Obter<TextBlock>("CatalogoVazio").Visibility = vista.IsEmpty ? Visibility.Visible : Visibility.Collapsed;
            };
            busca.TextChanged += delegate { filtrar(); };
            categoria.SelectionChanged += delegate { filtrar(); };
            // Each app's PropertyChanged updates the selected count. When the list shows only
            // selected apps, the refresh is queued with BeginInvoke, so it runs after the current
            // property change completes instead of inside it.
            PropertyChangedEventHandler alteracao = delegate
            {
                Obter<TextBlock>("SelecaoCatalogo").Text = apps.Count(delegate (AppCatalogo item) { return item.Selecionado; }) + " selecionados";
                if ((string)categoria.SelectedItem == "Selecionados")
                    Janela.Dispatcher.BeginInvoke(filtrar);
            };
            foreach (AppCatalogo app in apps)
                app.PropertyChanged += alteracao;
            // Unchecking each app raises PropertyChanged, so the count and a "Selecionados" filter
            // update through the handler above.
            Clique("CatalogoLimpar", delegate
            {
                foreach (AppCatalogo item in apps)
                    item.Selecionado = false;
            });
            Clique("CatalogoInstalar", delegate { ExecutarCatalogo("Instalar", "install", apps); });
            Clique("CatalogoAtualizar", delegate { ExecutarCatalogo("Atualizar", "upgrade", apps); });
            Clique("CatalogoRemover", delegate { ExecutarCatalogo("Desinstalar", "uninstall", apps); });
        }

        /// <summary>
        /// Installs, upgrades or uninstalls the checked apps one by one through WinGet. It stops
        /// early with no error if the window closes.
        /// </summary>
        private void ExecutarCatalogo(string acao, string comando, AppCatalogo[] catalogo)
        {
            if (executando)
            {
                MostrarMensagem("Aguarde a operação atual terminar.");
                return;
            }
            AppCatalogo[] selecionados = catalogo.Where(delegate (AppCatalogo app) { return app.Selecionado; }).ToArray();
            if (selecionados.Length == 0)
            {
                MostrarMensagem("Selecione pelo menos um aplicativo.");
                return;
            }
            // WinGet is launched from its App Installer alias path under the user's local
            // application data, not from a PATH lookup.
            string winget = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft", "WindowsApps", "winget.exe");
            if (MessageBox.Show(Janela, acao + " pelo WinGet?\n\n" + string.Join(", ", selecionados.Select(delegate (AppCatalogo app) { return app.Nome; })) +
                "\n\nO WinGet abre uma janela para acompanhar a operação e confirmar os termos quando necessário.",
                "Hyper · Aplicativos", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            ExecutarOperacao(acao + " aplicativos", delegate (Action<string> log)
            {
                int falhas = 0;
                foreach (AppCatalogo item in selecionados)
                {
                    if (fechada)
                        return;
                    // UseShellExecute opens WinGet in its own window, so the user can follow
                    // progress and accept terms there. Only the summary lines reach the log.
                    ProcessStartInfo info = new ProcessStartInfo(winget,
                        comando + " --id " + item.Id + " --exact --source winget") { UseShellExecute = true };
                    log(acao + " " + item.Nome + " · " + item.Id);
                    try
                    {
                        using (Process process = Process.Start(info))
                        {
                            if (process == null)
                                throw new InvalidOperationException("O Windows não iniciou o WinGet.");
                            // Waits for each package before starting the next. A nonzero exit code
                            // counts as a failure but does not stop the batch.
                            process.WaitForExit();
                            log(item.Nome + " · Código de saída " + process.ExitCode);
                            if (process.ExitCode != 0)
                                falhas++;
                        }
                    }
                    catch (Win32Exception erro)
                    {
                        throw new InvalidOperationException("Não foi possível abrir o WinGet. Verifique o Instalador de Aplicativo do Windows. " + erro.Message, erro);
                    }
                }
                // Reports failures only after every selected app has run. For example, 2 nonzero
                // exits out of 5 give one error naming 2 apps.
                if (falhas != 0)
                    throw new InvalidOperationException(falhas + " aplicativo(s) retornaram um erro. Confira o histórico.");
            });
        }

        /// <summary>
        /// Read-only checks that need administrator rights. When several are requested, they run in
        /// the order sfc, DISM, chkdsk, each through the same log.
        /// </summary>
        private void ExecutarVerificacoes(bool arquivos, bool imagem, bool disco)
        {
            if (executando)
            {
                MostrarMensagem("Aguarde a operação atual terminar.");
                return;
            }
            if (!TemAcessoAdministrador())
            {
                MostrarMensagem("Use Abrir como administrador para executar esta verificação.");
                return;
            }
            ExecutarOperacao("Verificar integridade do Windows", delegate (Action<string> log)
            {
                if (arquivos)
                    comandos.Executar("sfc.exe", "/verifyonly", log);
                if (imagem)
                    comandos.Executar("dism.exe", "/Online /Cleanup-Image /ScanHealth", log);
                if (disco)
                    comandos.Executar("cmd.exe", "/d /c chkdsk " + Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\') + " /scan", log);
                log("Verificação independente concluída. Nenhum reparo foi aplicado.");
            });
        }

        /// <summary>
        /// Runs the repairing forms of the checks after an OK/Cancel prompt. DISM RestoreHealth
        /// runs before `sfc /scannow` when both are requested.
        /// </summary>
        private void ExecutarReparo(bool imagem, bool arquivos)
        {
            if (executando)
            {
                MostrarMensagem("Aguarde a operação atual terminar.");
                return;
            }
            if (!TemAcessoAdministrador())
            {
                MostrarMensagem("Use Abrir como administrador para reparar o Windows.");
                return;
            }
            if (MessageBox.Show(Janela, "O Windows tentará reparar componentes e arquivos protegidos. Pode precisar de internet e demorar mais de 30 minutos. Deseja iniciar?",
                "Hyper · Reparo do Windows", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) != MessageBoxResult.OK)
                return;
            ExecutarOperacao("Reparar o Windows", delegate (Action<string> log)
            {
                if (imagem)
                    comandos.Executar("dism.exe", "/Online /Cleanup-Image /RestoreHealth", log);
                if (arquivos)
                    comandos.Executar("sfc.exe", "/scannow", log);
                log("Comandos encerrados. Confira o resultado informado pelo Windows e reinicie se solicitado.");
            });
        }

        /// <summary>
        /// Wraps the shared text factory and forces a white foreground. The default size is 14.
        /// </summary>
        private static TextBlock NovoTexto(string texto, double tamanho = 14)
        {
            TextBlock item = FerramentasJanela.Texto(texto, tamanho);
            item.Foreground = Brushes.White;
            return item;
        }

        /// <summary>
        /// The caption goes through Idioma.Texto, and the "Botao" style must exist in the window's
        /// resources, because FindResource throws when a key is missing.
        /// </summary>
        private Button NovoBotao(string texto, Action acao)
        {
            Button botao = new Button { Content = Idioma.Texto(texto), Style = (Style)Janela.FindResource("Botao"), Margin = new Thickness(0, 6, 8, 6) };
            botao.Click += delegate { acao(); };
            return botao;
        }

        private Border NovoCartao(UIElement conteudo)
        {
            return new Border { Style = (Style)Janela.FindResource("Cartao"), Padding = new Thickness(18), Margin = new Thickness(0, 0, 0, 12), Child = conteudo };
        }

        /// <summary>
        /// Creates a collapsed page, registers its name in the window's namescope, and adds it to
        /// the Grid that holds the "Inicio" page, so pages are shown by toggling visibility.
        /// </summary>
        private StackPanel NovaPagina(string nome, string titulo, string descricao)
        {
            StackPanel pagina = new StackPanel { Visibility = Visibility.Collapsed };
            Janela.RegisterName(nome, pagina);
            ((Grid)Obter<StackPanel>("Inicio").Parent).Children.Add(pagina);
            pagina.Children.Add(NovoTexto(titulo, 28));
            pagina.Children.Add(NovoTexto(descricao, 14));
            return pagina;
        }
    }
}
