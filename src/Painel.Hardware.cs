/*
 * Builds and feeds the hardware views of the panel: it rearranges the performance cards to add a
 * GPU card and a disk-activity chart, builds the "Meu PC" page with summary cards and per-group
 * detail tables, builds a sensor page, and adds the mouse, keyboard and GPU action cards. Hardware
 * data reaches the UI through ExibirHardwareDetalhado, and sensor samples through ExibirSensores.
 * Both replace or update fields such as hardwareDetalhado, sensores and sensoresPorNome, which the
 * filter buttons, the export commands and the reset button read later. The Configurar methods must
 * run before either Exibir method, because those methods write into controls the Configurar
 * methods create.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SelviTec
{
    internal sealed partial class Painel
    {
        private void ConfigurarPaginasAdicionais()
        {
            // The pages are built first; the greeting and the card rearrangement below only touch
            // controls that already exist.
            ConfigurarMeuPc();
            ConfigurarHardwareMonitor();
            ConfigurarPerfis();
            ConfigurarEntradaCartoes();
            ConfigurarPreferenciasHyper();
            ConfigurarManutencaoExtra();
            Clique("PontosInicio", () => AbrirConfiguracao(System.IO.Path.Combine(Environment.SystemDirectory, "SystemPropertiesProtection.exe")));
            Clique("LimpezaInicio", () => { Navegar("Armazenamento"); LerLimpeza(false); });
            Clique("MemoriaInicio", () => Navegar("Memoria"));
            Clique("SetupCatalogo", () => Navegar("Catalogo"));
            Obter<TextBlock>("SaudacaoInicio").Text = "Olá, " + Licenca.PrimeiroNome(Environment.UserName) + "!";
            var desempenho = Obter<StackPanel>("Desempenho");
            var gpu = new StackPanel();
            gpu.Children.Add(NovoTexto("Placa de vídeo", 19));
            // valorGpu, descricaoGpu and graficoGpu are kept in fields so that ExibirSensores can
            // update the GPU card on every sample.
            valorGpu = NovoTexto("—", 27); valorGpu.Foreground = Brushes.MediumPurple; gpu.Children.Add(valorGpu);
            var serieGpu = new System.Windows.Shapes.Path { Stroke = Brushes.MediumPurple, StrokeThickness = 1 };
            var areaGpu = new System.Windows.Shapes.Path { Fill = Brushes.MediumPurple, Opacity = .15 };
            // The canvas is drawn at 220 by 78, and the Viewbox with Stretch.Fill scales it to a
            // height of 120 without keeping the aspect ratio. ClipToBounds keeps the paths inside
            // the canvas.
            var canvasGpu = new Canvas { Width = 220, Height = 78, ClipToBounds = true }; canvasGpu.Children.Add(areaGpu); canvasGpu.Children.Add(serieGpu);
            gpu.Children.Add(new Viewbox { Height = 120, Stretch = Stretch.Fill, Child = canvasGpu });
            descricaoGpu = NovoTexto("Uso da GPU: driver NVIDIA ou engine 3D do Windows. — indica leitura indisponível.", 12); gpu.Children.Add(descricaoGpu);
            // The code expects at least two Grid rows of cards in "Desempenho", with the disk card
            // last in the first row and the CPU and memory cards first and last in the second row.
            var grades = desempenho.Children.OfType<Grid>().ToArray();
            var disco = grades[0].Children.OfType<Border>().Last();
            // The disk card comes out of grades[0] before the GPU card is added there, so Last()
            // still finds the disk card and not the new one.
            grades[0].Children.Remove(disco);
            // The memory card is taken out of the second row and is not added back here. The disk
            // card moves to column 0 of that row and the CPU card to column 2.
            var cpu = grades[1].Children.OfType<Border>().First();
            var memoria = grades[1].Children.OfType<Border>().Last();
            grades[1].Children.Remove(cpu);
            grades[1].Children.Remove(memoria);
            Grid.SetColumn(disco, 0);
            Grid.SetColumn(cpu, 2);
            grades[1].Children.Add(disco);
            grades[1].Children.Add(cpu);

            var cartaoGpu = NovoCartao(gpu);
            Grid.SetColumn(cartaoGpu, 2);
            grades[0].Children.Add(cartaoGpu);
            graficoGpu = new Grafico(serieGpu, areaGpu);

            // The disk card is reused for "atividade". Its header's first TextBlock becomes the
            // value, and its last TextBlock becomes the read/write line.
            var conteudoDisco = (StackPanel)disco.Child;
            var cabecalho = conteudoDisco.Children.OfType<DockPanel>().First();
            valorDiscoAtividade = cabecalho.Children.OfType<TextBlock>().First();
            // The XAML binding is cleared before text is set. Otherwise the binding would keep
            // control of the Text property, and the values that ExibirSensores writes would not
            // stay.
            System.Windows.Data.BindingOperations.ClearBinding(valorDiscoAtividade, TextBlock.TextProperty);
            valorDiscoAtividade.Text = "—";
            cabecalho.Children.OfType<TextBlock>().Last().Text = "Disco · atividade";
            descricaoDiscoIo = conteudoDisco.Children.OfType<TextBlock>().Last();
            System.Windows.Data.BindingOperations.ClearBinding(descricaoDiscoIo, TextBlock.TextProperty);
            descricaoDiscoIo.Text = "Aguardando contadores de leitura e escrita.";
            var canvasDisco = (Canvas)conteudoDisco.Children.OfType<Viewbox>().First().Child;
            var caminhosDisco = canvasDisco.Children.OfType<System.Windows.Shapes.Path>().ToArray();
            // Paths 1 and 2 of the disk canvas lose their Data bindings so Grafico can draw into
            // them. Path 0 is left as it is.
            System.Windows.Data.BindingOperations.ClearBinding(caminhosDisco[1], System.Windows.Shapes.Path.DataProperty);
            System.Windows.Data.BindingOperations.ClearBinding(caminhosDisco[2], System.Windows.Shapes.Path.DataProperty);
            // The arguments go in the same order as for the GPU chart: the stroked series path
            // (index 2) first, then the filled area path (index 1).
            graficoDiscoAtividade = new Grafico(caminhosDisco[2], caminhosDisco[1]);
        }

        private void ConfigurarMeuPc()
        {
            // The page is expected to have at least two children already, because the cards, the
            // motherboard line and the buttons are inserted at fixed positions 2, 3 and 4, in that
            // order.
            var painel = Obter<StackPanel>("Dispositivo");
            // The original device list is hidden. The summary cards and the detail tables take its
            // place.
            Obter<ItemsControl>("ListaDispositivo").Visibility = Visibility.Collapsed;
            var cartoes = new Grid { MinHeight = 170, Margin = new Thickness(0, 14, 0, 14) };
            foreach (var id in Enumerable.Range(0, 3)) cartoes.ColumnDefinitions.Add(new ColumnDefinition());
            resumoCpu = NovoTexto("Processador · aguardando leitura", 19);
            resumoRam = NovoTexto("Memória · aguardando leitura", 18);
            resumoGpu = NovoTexto("Gráficos · aguardando leitura", 19);
            TextBlock[] conteudos = { resumoCpu, resumoRam, resumoGpu };
            for (int i = 0; i < conteudos.Length; i++)
            {
                var cartao = NovoCartao(conteudos[i]);
                cartao.Margin = new Thickness(5);
                cartao.Background = new SolidColorBrush(Color.FromRgb(7, 25, 45));
                cartao.BorderBrush = Brushes.DeepSkyBlue;
                cartao.BorderThickness = new Thickness(1);
                Grid.SetColumn(cartao, i);
                cartoes.Children.Add(cartao);
            }
            // The three cards are placed in columns 0 to 2, matching the order of the conteudos
            // array: CPU, RAM, GPU.
            painel.Children.Insert(2, cartoes);
            resumoPlaca = NovoTexto("Placa-mãe · aguardando leitura", 13);
            painel.Children.Insert(3, resumoPlaca);
            var botoes = new WrapPanel();
            // Each name is used both as the button label and as the group filter. ExibirDetalhesPc
            // shows only rows whose DadoHardware.Grupo equals it exactly.
            foreach (var nome in new[] { "Processador", "Placa-mãe", "BIOS", "Memória", "Slots", "Gráficos", "Armazenamento", "Sistema" })
            {
                string filtro = nome;
                // Each button captures its own group name, stores it in filtroPc and redraws the
                // details card.
                botoes.Children.Add(NovoBotao(nome, () => { filtroPc = filtro; ExibirDetalhesPc(); }));
            }
            painel.Children.Insert(4, botoes);
            detalhesPc = new StackPanel();
            painel.Children.Add(detalhesPc);
            painel.Children.Add(NovoBotao("Exportar relatório…", ExportarHardware));
            // Both buttons start the same reload.
            Obter<Button>("AtualizarDispositivo").Click += (s, e) => CarregarHardware();
            Obter<Button>("SobreDispositivo").Click += (s, e) => CarregarHardware();
        }

        /// <summary>
        /// HardwareDetalhado.Ler runs on a thread-pool thread so the window stays responsive. The
        /// await returns to the WPF UI thread, so ExibirHardwareDetalhado can touch controls.
        /// </summary>
        private async void AtualizarHardwareDetalhado()
        {
            ExibirHardwareDetalhado(await System.Threading.Tasks.Task.Run(() => HardwareDetalhado.Ler()));
        }

        internal void ExibirHardwareDetalhado(DadoHardware[] dados)
        {
            // The array is kept so that the filter buttons and ExportarHardware can use it later
            // without reading again.
            hardwareDetalhado = dados;
            // Each summary line comes from HardwareDetalhado.Resumo, given a group and a field
            // name. The RAM card joins two of them, capacity and SMBIOS type, on separate lines.
            resumoCpu.Text = "PROCESSADOR\n" + HardwareDetalhado.Resumo(dados, "Processador", "Modelo");
            resumoRam.Text = "MEMÓRIA\n" + HardwareDetalhado.Resumo(dados, "Memória", "Capacidade (bytes)") +
                "\n" + HardwareDetalhado.Resumo(dados, "Memória", "Tipo SMBIOS");
            resumoGpu.Text = "GRÁFICOS\n" + HardwareDetalhado.Resumo(dados, "Gráficos", "Modelo");
            resumoPlaca.Text = HardwareDetalhado.Resumo(dados, "Placa-mãe", "Fabricante") + " · " +
                HardwareDetalhado.Resumo(dados, "Placa-mãe", "Modelo");
            ExibirDetalhesPc();
            // The count is the number of DadoHardware entries, in English or Portuguese depending
            // on Idioma.Ingles.
            Obter<TextBlock>("StatusDispositivo").Text = dados.Length + (Idioma.Ingles ? " hardware fields read." : " informações de hardware lidas.");
        }

        /// <summary>
        /// Rebuilds the details card from scratch on every call. The title is filtroPc, and there
        /// is one two-column row per matching field. A group with no matching entries gives a card
        /// with only the title.
        /// </summary>
        private void ExibirDetalhesPc()
        {
            detalhesPc.Children.Clear();
            var painel = new StackPanel();
            painel.Children.Add(NovoTexto(filtroPc, 21));
            foreach (var item in hardwareDetalhado.Where(d => d.Grupo == filtroPc))
            {
                var linha = new Grid();
                // The label column has a fixed width of 250, so values line up across rows. The
                // value column takes the rest.
                linha.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250) });
                linha.ColumnDefinitions.Add(new ColumnDefinition());
                var campo = NovoTexto(item.Campo, 13);
                campo.Foreground = new SolidColorBrush(Color.FromRgb(155, 192, 231));
                var valor = NovoTexto(item.Valor, 14);
                Grid.SetColumn(valor, 1);
                linha.Children.Add(campo);
                linha.Children.Add(valor);
                painel.Children.Add(linha);
            }
            detalhesPc.Children.Add(NovoCartao(painel));
        }

        private void ExportarHardware()
        {
            // An empty array means no reading has finished yet, so nothing is offered for saving.
            if (hardwareDetalhado.Length == 0) { MostrarMensagem("Aguarde a leitura do hardware."); return; }
            var dialogo = new Microsoft.Win32.SaveFileDialog { FileName = "Hyper-Meu-PC.csv", Filter = "Relatório CSV|*.csv" };
            // ShowDialog returns bool?, so comparing with true treats both Cancel and null as "do
            // not save".
            if (dialogo.ShowDialog(Janela) != true) return;
            try
            {
                // The report is a header row followed by one Grupo;Campo;Valor line per entry.
                // Each field goes through LeitorSensores.Escapar. UTF8Encoding(true) writes a
                // byte-order mark at the start of the file.
                System.IO.File.WriteAllLines(dialogo.FileName,
                    new[] { "Grupo;Campo;Valor" }.Concat(hardwareDetalhado.Select(d =>
                        string.Join(";", new[] { d.Grupo, d.Campo, d.Valor }.Select(LeitorSensores.Escapar)))),
                    new System.Text.UTF8Encoding(true));
                MostrarMensagem("Relatório exportado.");
            }
            catch (Exception e) { MostrarMensagem(e.Message); }
        }

        private void ConfigurarHardwareMonitor()
        {
            var aba = NovaPagina("HardwareMonitor", "Hardware Monitor",
                "Leituras disponíveis no Windows e no driver NVIDIA. Mínimos e máximos da sessão; temperaturas, tensões ou ventoinhas sem suporte aparecem como —. Não instala drivers.");
            var botoes = new WrapPanel();
            // Only Expander children are touched, which are the group sections that ExibirSensores
            // builds.
            botoes.Children.Add(NovoBotao("Expandir tudo", () => { foreach (var g in gruposSensores.Children.OfType<Expander>()) g.IsExpanded = true; }));
            // Zerar is called on every known sensor, so the session minimum and maximum restart
            // from the next samples.
            botoes.Children.Add(NovoBotao("Zerar mín./máx.", () => { foreach (var s in sensores) s.Zerar(); }));
            botoes.Children.Add(NovoBotao("Exportar CSV…", () =>
            {
                var dialogo = new Microsoft.Win32.SaveFileDialog { FileName = "Hyper-Sensores.csv", Filter = "CSV|*.csv" };
                if (dialogo.ShowDialog(Janela) != true) return;
                try { System.IO.File.WriteAllText(dialogo.FileName, LeitorSensores.Csv(sensores), new System.Text.UTF8Encoding(true)); }
                catch (Exception e) { MostrarMensagem(e.Message); }
            }));
            aba.Children.Add(botoes);
            estadoSensores = NovoTexto("Aguardando leitura…", 12);
            aba.Children.Add(estadoSensores);
            gruposSensores = new StackPanel();
            aba.Children.Add(NovoCartao(gruposSensores));
        }

        /// <summary>
        /// Merges one round of samples into the persistent sensor list. A sensor is identified by
        /// "Grupo/Nome", so, for example, "Disco 0/Leitura" and "Disco 1/Leitura" stay separate.
        /// Sensors are only ever added, never removed.
        /// </summary>
        internal void ExibirSensores(AmostraSensor[] amostras)
        {
            bool novoSensor = false;
            // Every known sensor first gets null. A sensor missing from this round therefore ends
            // up with no current value, and one that is present is updated again in the loop.
            foreach (var sensor in sensores) sensor.Atualizar(null);
            foreach (var amostra in amostras)
            {
                string chave = amostra.Grupo + "/" + amostra.Nome;
                Sensor sensor;
                if (!sensoresPorNome.TryGetValue(chave, out sensor))
                {
                    // A new sensor is built from the sample itself and is not updated again in
                    // this round. The flag makes the group lists be rebuilt.
                    sensor = new Sensor(amostra); sensoresPorNome[chave] = sensor; sensores.Add(sensor); novoSensor = true;
                }
                else sensor.Atualizar(amostra.Valor);
            }
            // When no new sensor appeared, the existing ListViews keep showing the same Sensor
            // objects and nothing is rebuilt.
            if (novoSensor)
            {
                // This collects the headers of the groups that are expanded now, so a rebuild
                // keeps them open. Only the first build opens the first group by default.
                var expandidos = gruposSensores.Children.OfType<Expander>().Where(e => e.IsExpanded).Select(e => (string)e.Header).ToArray();
                bool primeiraMontagem = gruposSensores.Children.Count == 0;
                gruposSensores.Children.Clear();
                // GroupBy keeps the order in which groups first appear in sensores, so sections
                // stay in a stable order across rebuilds.
                foreach (var grupo in sensores.GroupBy(s => s.Grupo))
                {
                    var visualizacao = new GridView();
                    // The columns bind to the Sensor properties Nome, Atual, Minimo and Maximo by
                    // name. The header text "Minimo" and "Maximo" doubles as the property path.
                    visualizacao.Columns.Add(new GridViewColumn { Header = "Sensor", DisplayMemberBinding = new System.Windows.Data.Binding("Nome"), Width = 380 });
                    foreach (var titulo in new[] { "Atual", "Minimo", "Maximo" })
                        visualizacao.Columns.Add(new GridViewColumn { Header = titulo, DisplayMemberBinding = new System.Windows.Data.Binding(titulo), Width = 130 });
                    var lista = new ListView { ItemsSource = grupo.ToArray(), View = visualizacao, Background = Brushes.Transparent, Foreground = Brushes.White, BorderThickness = new Thickness(0) };
                    var estilo = new Style(typeof(GridViewColumnHeader));
                    estilo.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(10, 28, 51))));
                    estilo.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.White));
                    estilo.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(43, 75, 112))));
                    estilo.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 5, 8, 5)));
                    // The header style is stored in the list's resources under the
                    // GridViewColumnHeader type, so it applies only to that list's headers.
                    lista.Resources[typeof(GridViewColumnHeader)] = estilo;
                    gruposSensores.Children.Add(new Expander
                    {
                        Header = grupo.Key,
                        Foreground = Brushes.White,
                        IsExpanded = expandidos.Contains(grupo.Key) || (primeiraMontagem && gruposSensores.Children.Count == 0),
                        Content = lista,
                        Margin = new Thickness(0, 6, 0, 6)
                    });
                }
            }
            // Only samples with a value are counted, so unsupported readings that show as — do not
            // add to the number.
            estadoSensores.Text = amostras.Count(a => a.Valor.HasValue) + " leituras disponíveis · atualizado às " + DateTime.Now.ToString("HH:mm:ss") + " · temperatura do processador indisponível sem provedor compatível.";
            // An NVIDIA "Uso" reading is preferred, and the busiest 3D engine is used as a
            // fallback. If neither exists, the GPU card keeps its previous text and no point is
            // added to its chart.
            var gpu = amostras.FirstOrDefault(a => a.Grupo.StartsWith("NVIDIA") && a.Nome == "Uso") ?? amostras.FirstOrDefault(a => a.Nome == "Engine 3D mais ocupado");
            if (gpu != null)
            {
                valorGpu.Text = Percentual(gpu.Valor); descricaoGpu.Text = gpu.Grupo + " · " + gpu.Nome; graficoGpu.Adicionar(gpu.Valor, 100);
            }
            double[] atividadeDisco = amostras.Where(a => a.Nome == "Atividade informada" && a.Valor.HasValue).Select(a => a.Valor.Value).ToArray();
            // The busiest disk is shown, not an average. For example, readings of 12 and 80 give
            // 80. With no readings the value is null and the card shows the Percentual text for
            // null.
            double? atividade = atividadeDisco.Length == 0 ? (double?)null : atividadeDisco.Max();
            valorDiscoAtividade.Text = Percentual(atividade);
            graficoDiscoAtividade.Adicionar(atividade, 100);
            var leituraDisco = amostras.Where(a => a.Nome == "Leitura").Select(a => a.Valor).ToArray();
            var escritaDisco = amostras.Where(a => a.Nome == "Escrita").Select(a => a.Valor).ToArray();
            // Sum over double? skips nulls and returns 0 when there are none, so .Value cannot
            // fail. For example, reads of 1.5 and null give 1.5. Both totals add up all disks.
            descricaoDiscoIo.Text = leituraDisco.Any(v => v.HasValue)
                ? "Leitura " + leituraDisco.Sum().Value.ToString("N1") + " MiB/s · Escrita " + escritaDisco.Sum().Value.ToString("N1") + " MiB/s · discos combinados"
                : "Contadores de disco indisponíveis.";
        }

        private void ConfigurarEntradaCartoes()
        {
            // Two pages are created here. Their action cards are added through AdicionarAcao, and
            // both pages get the same shared button row.
            var mouse = NovaPagina("Mouse", "Mouse",
                "Preferências de entrada reversíveis. Os ajustes não modificam a taxa USB nem garantem menor latência física.");
            var teclado = NovaPagina("Teclado", "Teclado",
                "Repetição de teclas e filtros de acessibilidade. Cada mudança guarda a configuração anterior.");
            AdicionarAcao(mouse, "Desligar a aceleração do ponteiro", "Preserva a sensibilidade escolhida no Windows.", () => AjustarEntradaCartao("mouse"));
            AdicionarAcao(teclado, "Repetição mais rápida", "Menor espera e maior velocidade de repetição. As teclas repetem mais cedo ao manter pressionado.", () => AjustarEntradaCartao("repeticao"));
            AdicionarAcao(teclado, "Desligar Teclas de Filtro", "Altera um recurso de acessibilidade. Ative somente se você não utiliza esse filtro.", () => AjustarEntradaCartao("filtro"));
            foreach (var pagina in new[] { mouse, teclado })
            {
                var botoes = new WrapPanel();
                // Reading the current settings moves to the "Entrada" page first, so the result
                // appears there and not on the mouse or keyboard page.
                botoes.Children.Add(NovoBotao("Ler configuração atual", () => { Navegar("Entrada"); LerEntrada(); }));
                // Restoring goes through ExecutarOperacao with the log it supplies, and brings
                // back both mouse and keyboard settings at once.
                botoes.Children.Add(NovoBotao("Restaurar mouse e teclado", () => ExecutarOperacao("Restaurar entrada", log => EditorEntrada().Restaurar(log))));
                botoes.Children.Add(NovoBotao("Opções de acessibilidade", () => AbrirConfiguracao("ms-settings:easeofaccess-keyboard")));
                pagina.Children.Add(botoes);
            }
            var gpu = Obter<StackPanel>("Gpu");
            // These GPU cards only open Windows Settings pages. Nothing is changed from here.
            AdicionarAcao(gpu, "Taxa de atualização do monitor", "Confira e escolha a taxa suportada pelo seu monitor nas configurações de vídeo do Windows.", () => AbrirConfiguracao("ms-settings:display-advanced"));
            AdicionarAcao(gpu, "Agendamento de GPU por hardware", "A disponibilidade depende do driver e da GPU. Altere e compare nas configurações gráficas do Windows; pode exigir reiniciar.", () => AbrirConfiguracao("ms-settings:display-advancedgraphics"));
        }

        private void AdicionarAcao(StackPanel pagina, string titulo, string descricao, Action acao)
        {
            // The Tag marks the one WrapPanel of action cards on each page. The first call creates
            // it and appends it at the end, and later calls add to that same panel, so the cards
            // stay together.
            var cartoes = pagina.Children.OfType<WrapPanel>().FirstOrDefault(c => Equals(c.Tag, "CartoesAcao"));
            if (cartoes == null) { cartoes = new WrapPanel { Tag = "CartoesAcao" }; pagina.Children.Add(cartoes); }
            var painel = new StackPanel { Width = 270, MinHeight = 170 };
            painel.Children.Add(NovoTexto(titulo, 19));
            painel.Children.Add(NovoTexto(descricao, 14));
            painel.Children.Add(NovoBotao("Configurar", acao));
            var cartao = NovoCartao(painel);
            cartao.Margin = new Thickness(0, 0, 12, 12);
            cartoes.Children.Add(cartao);
        }

        private void AjustarEntradaCartao(string tipo)
        {
            // Only the filter change asks first. Cancel returns before anything is read or
            // written.
            if (tipo == "filtro" && MessageBox.Show(Janela, "Desligar as Teclas de Filtro nesta conta?", "PC Fast · Teclado", MessageBoxButton.OKCancel) != MessageBoxResult.OK) return;
            ExecutarOperacao("PC Fast · " + tipo, log =>
            {
                // The current input settings are read inside the operation. Only the entries for
                // the chosen kind are changed, and the whole array is written back. The indices
                // follow the layout that entradaWindows.Ler returns.
                uint[] dados = entradaWindows.Ler();
                if (tipo == "mouse") dados[2] = 0;
                if (tipo == "repeticao") { dados[4] = 0; dados[5] = 31; }
                // This clears only bit 0 of entry 6 and keeps its other flags. For example, 3
                // becomes 2.
                if (tipo == "filtro") dados[6] &= ~1U;
                EditorEntrada().Aplicar(dados, log);
            });
        }
    }
}
