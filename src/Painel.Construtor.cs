/*
 * Builds and drives the main window: the constructor loads the window layout and icon from
 * embedded resources, takes a tweak catalog (the built-in one when none is passed), creates the
 * four usage graphs and wires navigation, search, title-bar buttons and window events. Navegar
 * shows one page at a time and triggers each page's loading the first time or every time it is
 * opened. FiltrarAjustes splits the catalog into four groups by the search term. AtualizarAjustes
 * re-reads every tweak and redraws the compliance gauge, and ExibirLeitura copies a monitor
 * reading into the text fields and the graphs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Media;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Interop;

namespace SelviTec
{
    internal sealed partial class Painel
    {
        private readonly IConsultaEnergia consultaEnergia = new PlanosEnergiaWindows();
        private readonly IRegistroEnergia registroEnergia = new RegistroEnergia();
        private readonly IExecutorWindows comandos = new ExecutorWindows();
        private readonly LimpezaArquivos limpeza = new LimpezaArquivos(null, null);
        private readonly IEntradaWindows entradaWindows = new EntradaWindows();
        private readonly IRegistroEntrada registroEntrada = new RegistroEntrada();
        private readonly RegistroGpu registroGpu = new RegistroGpu();
        /// <summary>
        /// Starts as an empty array, so anything that reads it before it is replaced sees zero
        /// items instead of null.
        /// </summary>
        private ArquivoLimpeza[] arquivosLimpeza = new ArquivoLimpeza[0];
        /// <summary>
        /// Eight field names: the same four names with an AC suffix come first, then again with a
        /// DC suffix, so index i and i + 4 are the same setting.
        /// </summary>
        private readonly string[] camposEnergia = { "CpuMinAC", "CpuMaxAC", "TelaAC", "SonoAC", "CpuMinDC", "CpuMaxDC", "TelaDC", "SonoDC" };
        private readonly HashSet<string> paginasCarregando = new HashSet<string>();
        private readonly Dictionary<string, Func<object[]>> leitores = new Dictionary<string, Func<object[]>>();
        /// <summary>
        /// Navegar tests Length == 0 to decide whether to call CarregarHardware, so the hardware
        /// list loads on the first visit to Dispositivo and is retried on later visits while it is
        /// still empty.
        /// </summary>
        private DadoHardware[] hardwareDetalhado = new DadoHardware[0];
        private readonly ObservableCollection<Sensor> sensores = new ObservableCollection<Sensor>();
        private readonly LeitorSensores leitorSensores = new LeitorSensores();
        private readonly Dictionary<string, Sensor> sensoresPorNome = new Dictionary<string, Sensor>();
        private string filtroPc = "Processador";
        private bool efeitosHyper = true;
        private readonly MonitorSistema monitor = new MonitorSistema();
        /// <summary>
        /// Computed once, when the panel is created, from the logical processor count; it is not
        /// recalculated later.
        /// </summary>
        private bool recursosLimitados = HardwarePc.RecursosLimitados(Environment.ProcessorCount, null);

        /// <summary>
        /// A null catalog, the default, falls back to the built-in list from CriarAjustes.
        /// </summary>
        internal Painel(LinhaAjuste[] catalogo = null)
        {
            Idioma.Carregar();
            // The resource name must match the embedded name exactly; otherwise the stream is null
            // and loading the layout fails, leaving no window.
            using (var stream = typeof(Painel).Assembly.GetManifestResourceStream("SelviTec.Painel.xaml"))
                Janela = (Window)XamlReader.Load(stream);
            // Picks the widest frame in the icon file; OnLoad decodes the whole image at once, so
            // the stream can be disposed right after this line.
            using (var stream = typeof(Painel).Assembly.GetManifestResourceStream("SelviTec.Icone.ico"))
                Janela.Icon = new IconBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames.OrderByDescending(frame => frame.PixelWidth).First();
            ajustes = catalogo ?? CriarAjustes();
            // The order Cpu, Ram, Disco, Rede fixes the indexes 0 to 3 that ExibirLeitura uses;
            // each graph is drawn with the Path elements named Linha plus the name and Area plus
            // the name.
            graficos = new[] { "Cpu", "Ram", "Disco", "Rede" }.Select(nome => new Grafico(Obter<Path>("Linha" + nome), Obter<Path>("Area" + nome))).ToArray();
            ConfigurarFerramentas();
            ConfigurarPaginasSistema();
            ConfigurarOperacoes();
            ConfigurarCentral();
            ConfigurarPaginasAdicionais();
            // Pages with no matching Nav radio button are skipped; each handler closes over its
            // own copy of the page name.
            foreach (var pagina in Paginas)
            {
                var destino = pagina;
                var navegacao = Obter<RadioButton>("Nav" + destino);
                if (navegacao != null)
                    navegacao.Click += (sender, args) => Navegar(destino);
            }
            var busca = Obter<TextBox>("Busca");
            // The untrimmed length decides searching mode, so typing only spaces hides the hint
            // and jumps to Otimizar, while FiltrarAjustes trims the term to empty and shows every
            // tweak.
            busca.TextChanged += (sender, args) =>
            {
                var pesquisando = busca.Text.Length > 0;
                Obter<TextBlock>("DicaBusca").Visibility = pesquisando ? Visibility.Collapsed : Visibility.Visible;
                Obter<Button>("LimparBusca").Visibility = pesquisando ? Visibility.Visible : Visibility.Collapsed;
                if (pesquisando) Navegar("Otimizar");
                FiltrarAjustes();
            };
            // Clear raises TextChanged with empty text, which brings the hint back and hides this
            // button before focus returns to the box.
            Clique("LimparBusca", () => { busca.Clear(); busca.Focus(); });
            // Clearing alone never navigates, because the handler only jumps to Otimizar for
            // non-empty text, hence the explicit Navegar.
            Clique("VerAjustes", () => { busca.Clear(); Navegar("Otimizar"); });
            Clique("VerMemoria", () => Navegar("Memoria"));
            Clique("VerFerramentas", () => Navegar("Ferramentas"));
            Clique("AtualizarApps", () => AtualizarApps());
            Clique("AbrirInicializacao", () => Navegar("Inicializacao"));
            Clique("AbrirArmazenamento", () => Navegar("Armazenamento"));
            Clique("RestaurarTudo", RestaurarTudo);
            Clique("RestaurarInicio", RestaurarTudo);
            Clique("LogoSelviTec", () => Navegar("Sobre"));
            Clique("SiteGarlaVio", () => AbrirConfiguracao("https://fornecedor.example/"));
            Obter<TextBlock>("VersaoSobre").Text = "Versão " + typeof(Painel).Assembly.GetName().Version.ToString(3);
            Obter<TextBlock>("VersaoMarca").Text = "v" + typeof(Painel).Assembly.GetName().Version.ToString(3);
            Clique("Minimizar", () => SystemCommands.MinimizeWindow(Janela));
            Clique("Maximizar", () =>
            {
                if (Janela.WindowState == WindowState.Maximized) SystemCommands.RestoreWindow(Janela);
                else SystemCommands.MaximizeWindow(Janela);
            });
            Clique("Fechar", () => SystemCommands.CloseWindow(Janela));
            // Swaps the glyph and tooltip between maximize and restore, and copies the tooltip
            // into the automation name so screen readers announce the same label; any state
            // change, minimizing included, also re-runs ControlarMonitor.
            Janela.StateChanged += (sender, args) =>
            {
                var maximizar = Obter<Button>("Maximizar");
                var maximizado = Janela.WindowState == WindowState.Maximized;
                maximizar.Content = maximizado ? "\uE923" : "\uE922";
                maximizar.ToolTip = maximizado ? "Restaurar janela" : "Maximizar";
                AutomationProperties.SetName(maximizar, maximizar.ToolTip.ToString());
                ControlarMonitor();
            };
            // One window-level handler sees the routed Click of every button in the window, on top
            // of the per-button Clique handlers; clicks already marked handled do not reach it.
            Janela.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ExecutarAcao));
            // Re-reads every tweak whenever the window regains focus, so changes made outside the
            // app show up on return.
            Janela.Activated += (sender, args) => AtualizarAjustes();
            // Ticks run on the UI thread at background priority every two seconds; the timer is
            // not started here, and Loaded, StateChanged and Navegar all go through
            // ControlarMonitor.
            timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (sender, args) => AtualizarMonitor();
            Janela.Loaded += (sender, args) => ControlarMonitor();
            // A monitor read already in flight can complete after close; AtualizarMonitor finds
            // the timer stopped once the await returns and discards it.
            Janela.Closed += (sender, args) => { fechada = true; timer.Stop(); };
            // Filters once with the empty search box, so all four groups are filled before the
            // first page is shown.
            FiltrarAjustes();
            Navegar("Inicio");
            // Loaded handlers run in the order they were added, so ControlarMonitor runs before
            // the language is applied.
            Janela.Loaded += (s, e) => Idioma.Aplicar(Janela);
        }

        /// <summary>
        /// Returns 24 rows: 12 Visual, 5 Explorador, 4 Privacidade and 3 Jogos. Each group string
        /// must be one of the four that FiltrarAjustes loops over, or the row is never shown.
        /// </summary>
        private static LinhaAjuste[] CriarAjustes()
        {
            // A single history object is shared by every row, so all tweaks record their data
            // under this one registry key.
            var historico = new HistoricoRegistro("Software\\SelviTec\\Copias\\v1");
            return new[]
            {
                new LinhaAjuste("Visual", "Transparência", "Reduz a transparência em superfícies do Windows. Pode exigir sair e entrar na conta.", new Ajuste("Transparencia", new PreferenciaRegistro("Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "EnableTransparency"), historico, false)),
                new LinhaAjuste("Visual", "Animações de janelas", "Reduz o movimento ao minimizar e restaurar janelas.", new Ajuste("Animacao", new AnimacaoJanelas(), historico, false)),
                new LinhaAjuste("Visual", "Animações de menus", "Desativa o efeito de movimento e transição ao abrir menus compatíveis.", new Ajuste("AnimacaoMenus", new EfeitoVisual(0x1002, 0x1003, false), historico, false)),
                new LinhaAjuste("Visual", "Animações de dicas", "Faz dicas de ferramentas compatíveis aparecerem sem animação.", new Ajuste("AnimacaoDicas", new EfeitoVisual(0x1016, 0x1017, false), historico, false)),
                new LinhaAjuste("Visual", "Animações de caixas de seleção", "Desativa a abertura animada de listas suspensas compatíveis.", new Ajuste("AnimacaoCaixas", new EfeitoVisual(0x1004, 0x1005, false), historico, false)),
                new LinhaAjuste("Visual", "Rolagem suave de listas", "Desativa a animação de rolagem nas listas que seguem esta preferência do Windows.", new Ajuste("RolagemListas", new EfeitoVisual(0x1006, 0x1007, false), historico, false)),
                new LinhaAjuste("Visual", "Sombra do ponteiro", "Remove a sombra do cursor do mouse.", new Ajuste("SombraPonteiro", new EfeitoVisual(0x101A, 0x101B, false), historico, false)),
                new LinhaAjuste("Visual", "Sombras em interfaces compatíveis", "Desativa sombras em janelas e menus que usam a preferência clássica do Windows.", new Ajuste("SombrasInterface", new EfeitoVisual(0x1024, 0x1025, false), historico, false)),
                new LinhaAjuste("Visual", "Degradê em títulos de janelas", "Simplifica a barra de título de aplicativos que usam o estilo clássico do Windows.", new Ajuste("DegradeTitulos", new EfeitoVisual(0x1008, 0x1009, false), historico, false)),
                new LinhaAjuste("Visual", "Transição de itens de menu", "Faz o item selecionado desaparecer imediatamente ao fechar menus compatíveis.", new Ajuste("TransicaoSelecao", new EfeitoVisual(0x1014, 0x1015, false), historico, false)),
                new LinhaAjuste("Visual", "Animações dentro dos aplicativos", "Desativa animações de conteúdo nos aplicativos que respeitam esta preferência do Windows.", new Ajuste("AnimacaoConteudo", new EfeitoVisual(0x1042, 0x1043, false), historico, false)),
                new LinhaAjuste("Visual", "Conteúdo completo ao arrastar janelas", "Usa o contorno da janela durante o arraste nas janelas compatíveis, reduzindo o redesenho do conteúdo.", new Ajuste("ConteudoArraste", new EfeitoVisual(0x0026, 0x0025, true), historico, false)),
                new LinhaAjuste("Explorador", "Usar apenas ícones", "Substitui miniaturas de arquivos por ícones no Explorador. Reabra as janelas do Explorador para conferir.", new Ajuste("ApenasIcones", new PreferenciaRegistro("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced", "IconsOnly"), historico, true)),
                new LinhaAjuste("Explorador", "Manipuladores de pré-visualização", "Desativa a pré-visualização de conteúdo no painel do Explorador. Reabra as janelas do Explorador para conferir.", new Ajuste("PreviaExplorador", new PreferenciaRegistro("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced", "ShowPreviewHandlers"), historico, false)),
                new LinhaAjuste("Explorador", "Dicas de arquivos e pastas", "Oculta descrições exibidas ao passar o mouse pelos itens. Reabra as janelas do Explorador para conferir.", new Ajuste("DicasExplorador", new PreferenciaRegistro("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced", "ShowInfoTip"), historico, false)),
                new LinhaAjuste("Explorador", "Tamanho de pastas nas dicas", "Desativa a consulta de tamanho exibida nas dicas das pastas. Reabra as janelas do Explorador para conferir.", new Ajuste("TamanhoNasDicas", new PreferenciaRegistro("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced", "FolderContentsInfoTip"), historico, false)),
                new LinhaAjuste("Explorador", "Sugestões de provedores de sincronização", "Oculta sugestões desses provedores no Explorador. Reabra as janelas do Explorador para conferir.", new Ajuste("SugestoesSincronizacao", new PreferenciaRegistro("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced", "ShowSyncProviderNotifications"), historico, false)),
                new LinhaAjuste("Privacidade", "Arquivos recentes", "Oculta arquivos recentes na página inicial do Explorador. Os arquivos continuam no disco.", new Ajuste("ArquivosRecentes", new PreferenciaRegistro("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer", "ShowRecent"), historico, false)),
                new LinhaAjuste("Privacidade", "Pastas frequentes", "Oculta pastas frequentes na página inicial do Explorador.", new Ajuste("PastasFrequentes", new PreferenciaRegistro("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer", "ShowFrequent"), historico, false)),
                new LinhaAjuste("Privacidade", "Histórico de abertura de apps", "Desativa o uso desse histórico pelo Windows para melhorar o Iniciar e a pesquisa.", new Ajuste("HistoricoApps", new PreferenciaRegistro("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced", "Start_TrackProgs"), historico, false)),
                new LinhaAjuste("Privacidade", "Experiências personalizadas", "Desativa a preferência que permite usar dados de diagnóstico para personalizar dicas e recomendações.", new Ajuste("ExperienciasPersonalizadas", new PreferenciaRegistro("Software\\Microsoft\\Windows\\CurrentVersion\\Privacy", "TailoredExperiencesWithDiagnosticDataEnabled"), historico, false)),
                new LinhaAjuste("Jogos", "Captura de jogos", "Desativa a preferência de captura do Windows. Ative novamente se usa gravação pela Xbox Game Bar.", new Ajuste("CapturaJogos", new PreferenciaRegistro("Software\\Microsoft\\Windows\\CurrentVersion\\GameDVR", "AppCaptureEnabled"), historico, false)),
                new LinhaAjuste("Jogos", "Modo de Jogo", "Ativa o Modo de Jogo do Windows. O efeito depende do jogo e da carga do computador.", new Ajuste("ModoJogo", new PreferenciaRegistro("Software\\Microsoft\\GameBar", "AutoGameModeEnabled"), historico, true)),
                new LinhaAjuste("Jogos", "Abrir Game Bar pelo controle", "Desativa a abertura da Game Bar pelo botão do controle.", new Ajuste("GameBarControle", new PreferenciaRegistro("Software\\Microsoft\\GameBar", "UseNexusForGameBarEnabled"), historico, false))
            };
        }
        /// <summary>
        /// Wires the repair and restore-point buttons and fills two shortcut lists; shortcut
        /// targets take three forms: a hyper: name, an ms-settings: URI or an executable path in
        /// the system directory.
        /// </summary>
        private void ConfigurarFerramentas()
        {
            // The three repair buttons differ only in the two flags passed to ExecutarReparo.
            Clique("RepararCompleto", () => ExecutarReparo(true, true));
            Clique("RepararSfc", () => ExecutarReparo(false, true));
            Clique("RepararDism", () => ExecutarReparo(true, false));
            Clique("CriarPonto", () => AbrirConfiguracao(System.IO.Path.Combine(Environment.SystemDirectory, "SystemPropertiesProtection.exe")));
            Obter<ItemsControl>("ItensFerramentas").ItemsSource = new[]
            {
                new Atalho("\uE7FC", "Overlay de recursos", "CPU e RAM reais em uma janela sobreposta.", "hyper:overlay"),
                new Atalho("\uE7FC", "Biblioteca de jogos", "Jogos detectados e executáveis adicionados nesta sessão.", "hyper:biblioteca"),
                new Atalho("\uE714", "Clipes e gravação", "Captura do Windows, atalhos e pasta de vídeos.", "hyper:clipes"),
                new Atalho("\uE962", "Teste do mouse", "Contagem de eventos Raw Input por segundo.", "hyper:mouse"),
                new Atalho("\uE7F4", "Teste de monitor", "Cores, pixels e movimento em uma tela local.", "hyper:monitor"),
                new Atalho("\uE839", "Rede e velocidade", "Ping, perda de pacotes e acesso ao teste de velocidade.", "hyper:rede"),
                new Atalho("\uE7F4", "Comparar resultados de GPU", "Compare resultados do mesmo benchmark.", "hyper:comparar"),
                new Atalho("\uE83D", "Segurança e IA", "Proteção e gerenciamento de aplicativos do Windows.", "hyper:seguranca"),
                new Atalho("\uE7B8", "Apps de inicialização", "Configure as entradas da sua conta e restaure quando precisar.", "ms-settings:startupapps"),
                new Atalho("\uEDA2", "Armazenamento", "Confira o que ocupa espaço e as opções de limpeza.", "ms-settings:storagesense"),
                new Atalho("\uE74D", "Limpeza e recuperação", "Selecione temporários, recupere ou exclua arquivos.", "ms-settings:storagepolicies"),
                new Atalho("\uE7FC", "Aplicativos abertos", "Confira o uso de RAM dos aplicativos e suas opções.", System.IO.Path.Combine(Environment.SystemDirectory, "Taskmgr.exe")),
                new Atalho("\uE945", "Energia", "Configure CPU, suspensão e tempos de tela.", "ms-settings:powersleep"),
                new Atalho("\uE9D9", "Memória", "Reduza a memória residente dos aplicativos selecionados.", System.IO.Path.Combine(Environment.SystemDirectory, "Taskmgr.exe"))
            };
            // These cards point only at Settings pages and have no hyper: targets.
            Obter<ItemsControl>("ItensSistema").ItemsSource = new[]
            {
                new Atalho("\uE7FC", "Modo de Jogo", "Abra o controle nativo para escolher a preferência.", "ms-settings:gaming-gamemode"),
                new Atalho("\uE714", "Capturas de jogos", "Revise gravação, pasta de destino e opções de captura.", "ms-settings:gaming-gamedvr"),
                new Atalho("\uE7F4", "Rede", "Execute diagnóstico e limpe o cache DNS.", "ms-settings:network"),
                new Atalho("\uE946", "Sobre o PC", "Veja as especificações e a edição do Windows.", "ms-settings:about")
            };
        }
        /// <summary>
        /// Returns at once when the page is already current, so clicking the active item neither
        /// re-animates nor reloads its data.
        /// </summary>
        private void Navegar(string destino)
        {
            if (paginaAtual == destino) return;
            paginaAtual = destino;
            // Every page in Paginas must exist as a StackPanel with the same name, since the
            // result of Obter is used without a null check.
            foreach (var pagina in Paginas)
                Obter<StackPanel>(pagina).Visibility = pagina == destino ? Visibility.Visible : Visibility.Collapsed;
            var navegacao = Obter<RadioButton>("Nav" + destino);
            // When the destination has no Nav button, every radio button is unchecked so no item
            // stays highlighted for a page that is not showing.
            if (navegacao != null) navegacao.IsChecked = true;
            else foreach (var pagina in Paginas)
            {
                var outra = Obter<RadioButton>("Nav" + pagina);
                if (outra != null) outra.IsChecked = false;
            }
            Obter<ScrollViewer>("Rolar").ScrollToTop();
            AnimarPagina(destino);
            // Memoria and Gpu refresh on every visit; Energia, Entrada and Dispositivo load only
            // while their flag or data shows they have not loaded yet.
            if (destino == "Memoria") AtualizarApps();
            if (destino == "Energia" && !planosCarregados) CarregarPlanos();
            if (destino == "Entrada" && entradaCarregada == null) LerEntrada();
            if (destino == "Gpu") AtualizarGpu();
            AtualizarPaginaSistema(destino);
            if (destino == "Dispositivo" && hardwareDetalhado.Length == 0) CarregarHardware();
            // Called after paginaAtual is updated, so the monitor decision sees the new page.
            ControlarMonitor();
            // Reaplica o idioma depois que a página termina o layout.
            Janela.Dispatcher.BeginInvoke((Action)(() => { if (!fechada) Idioma.Aplicar(Janela); }), DispatcherPriority.Loaded);
        }
        /// <summary>
        /// For example, a term matching two Visual tweaks and nothing else leaves only GrupoVisual
        /// visible, with visiveis at 2 and the no-results text hidden.
        /// </summary>
        private void FiltrarAjustes()
        {
            var termo = Obter<TextBox>("Busca").Text.Trim();
            var visiveis = 0;
            foreach (var grupo in new[] { "Visual", "Explorador", "Privacidade", "Jogos" })
            {
                // The term was trimmed above, so an empty term is passed straight to Corresponde
                // for every row.
                var itens = ajustes.Where(item => item.Grupo == grupo && item.Corresponde(termo)).ToArray();
                Obter<ItemsControl>("Itens" + grupo).ItemsSource = itens;
                Obter<StackPanel>("Grupo" + grupo).Visibility = itens.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                visiveis += itens.Length;
            }
            Obter<TextBlock>("SemResultados").Visibility = visiveis == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        internal bool AtualizarAjustes()
        {
            // BloqueioUsuario is disposed when the loop ends, even if Atualizar throws.
            try
            {
                using (new BloqueioUsuario())
                    foreach (var item in ajustes) item.Atualizar();
            }
            catch (Exception erro)
            {
                // One failure marks every tweak unavailable with the same message, including those
                // refreshed before the error.
                foreach (var item in ajustes) item.Indisponivel(erro.Message);
            }
            var concluidos = ajustes.Count(item => item.PodeRestaurar);
            var disponiveis = ajustes.Count(item => item.Disponivel);
            var recomendados = ajustes.Count(item => item.Disponivel && item.Aplicado);
            // With no available tweaks the fraction is set to 0, which avoids dividing by zero.
            var fracao = disponiveis == 0 ? 0 : (double)recomendados / disponiveis;
            // The gauge spans 240 degrees: 9 recommended out of 18 available gives 0.5, an angle
            // of 120 and the text 50%.
            Obter<RotateTransform>("PonteiroPainel").Angle = 240 * fracao;
            Obter<Path>("AgulhaPainel").Visibility = disponiveis == 0 ? Visibility.Collapsed : Visibility.Visible;
            // P0 rounds to a whole percent; the Replace removes the space some cultures put before
            // the sign.
            Obter<TextBlock>("IndicePainel").Text = disponiveis == 0 ? "—" : fracao.ToString("P0", Cultura).Replace(" %", "%");
            // With 24 tweaks, 18 available and 9 recommended this reads "9 de 18 verificados no
            // estado recomendado · 6 indisponíveis"; the suffix is left out when all are
            // available.
            Obter<TextBlock>("ResumoIndicePainel").Text = recomendados + " de " + disponiveis + " verificados no estado recomendado" + (disponiveis < ajustes.Length ? " · " + (ajustes.Length - disponiveis) + " indisponíveis" : "");
            Obter<TextBlock>("TotalAjustes").Text = concluidos + "/" + ajustes.Length;
            // The arc counts tweaks that can be restored, not those in the recommended state, so
            // it can differ from the gauge.
            Obter<Path>("Progresso").Data = Arco((double)concluidos / ajustes.Length);
            Obter<Button>("RestaurarTudo").IsEnabled = ajustes.Any(item => item.PodeRestaurar);
            // True only when every tweak in the catalog could be read.
            return ajustes.All(item => item.Disponivel);
        }
        /// <summary>
        /// Runs once per monitor reading and writes every field of it; the graphs each take one new
        /// point per call.
        /// </summary>
        internal void ExibirLeitura(Leitura leitura)
        {
            Obter<TextBlock>("Cpu").Text = Percentual(leitura.Cpu);
            Obter<TextBlock>("Ram").Text = Percentual(leitura.Ram);
            Obter<TextBlock>("Disco").Text = Percentual(leitura.Disco);
            // A missing free-space value shows a fixed message instead of a number.
            Obter<TextBlock>("Espaco").Text = leitura.DiscoLivre.HasValue
                ? leitura.DiscoLivre.Value.ToString("N1", Cultura) + " GiB livres · " + leitura.Unidade
                : "Espaço livre indisponível";
            Obter<TextBlock>("Download").Text = "↓ " + Velocidade(leitura.Download);
            Obter<TextBlock>("Upload").Text = "↑ " + Velocidade(leitura.Upload);
            // The RAM total is appended only when the reading has it; otherwise the line shows
            // just the processor count.
            var memoriaTotal = leitura.RamTotal.HasValue ? " · " + leitura.RamTotal.Value.ToString("N1", Cultura) + " GiB de RAM" : "";
            Obter<TextBlock>("Hardware").Text = string.Format(Cultura, "{0} processadores lógicos{1} · Windows", Environment.ProcessorCount, memoriaTotal);
            ExibirUsoMemoria(leitura);
            // CPU, RAM and disk are percentages drawn against a fixed maximum of 100.
            graficos[0].Adicionar(leitura.Cpu, 100);
            graficos[1].Adicionar(leitura.Ram, 100);
            graficos[2].Adicionar(leitura.Disco, 100);
            // Network plots download plus upload together and passes null instead of a fixed
            // maximum, unlike the three percentage graphs.
            graficos[3].Adicionar(leitura.Download + leitura.Upload, null);
        }
    }
}
