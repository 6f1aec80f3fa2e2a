/*
 * Loads the window's XAML from an embedded resource and checks it against what the code-behind
 * relies on. Each expected name must appear exactly once on the expected element type, pages built
 * in code must be absent from the markup, and the resources the code looks up or replaces must
 * exist with fitting types. Everything is checked on the raw XML with LINQ to XML, so no WPF
 * object is created.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SelviTec.Testes
{
    public class PainelXamlTests
    {
        /// <summary>
        /// P is the WPF presentation namespace, where elements and property elements such as
        /// Window.Resources live; X is the XAML namespace holding x:Name and x:Key.
        /// </summary>
        static readonly XNamespace P = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        /// <summary>
        /// The element type Painel casts each name to (Obter&lt;T&gt;, Clique), concatenated names
        /// expanded. The StackPanel row starts with the 22 pages; "Nav" + each page, the code-built
        /// ones too, names a sidebar RadioButton.
        /// </summary>
        static readonly string[,] Nomes =
        {
            { "Button", "AbrirArmazenamento AbrirComoAdministrador AbrirInicializacao AbrirSistemaLeve AnalisarTemporarios AplicarEnergia AplicarEntrada AplicarSistemaLeve AtualizarApps AtualizarArmazenamento AtualizarDispositivo AtualizarGpu AtualizarInicializacao AtualizarPlanos AtualizarProcessos AtualizarRede AtualizarServicos CatalogoAtualizar CatalogoInstalar CatalogoLimpar CatalogoRemover CopiarHistorico CriarPonto DiagnosticarRede DiagnosticarSistema EscolherJogoGpu EscolherJogosOtimizacao ExcluirArquivos Fechar GerenciarProcessos GerenciarRede GerenciarServicos LerEntrada LerPlano LimparBusca LimparDns LimparTemporariosAgora LimpezaDisco LimpezaInicio LogoSelviTec ManutAdmin ManutArquivos ManutDisco ManutDns ManutImagem ManutInicializacao ManutLimpeza ManutRevisao Maximizar MemoriaInicio Minimizar MoverArquivos OtimizarAparencia OtimizarEnergiaDireto OtimizarEntradaDireto OtimizarExplorador OtimizarGpu OtimizarJogos OtimizarPC OtimizarPrivacidade PararServico PontosInicio ReduzirMemoriaApps ReduzirMemoriaSelviTec RepararCompleto RepararDism RepararSfc RestaurarArquivos RestaurarEnergia RestaurarEntrada RestaurarGpu RestaurarInicio RestaurarSistemaLeve RestaurarTudo RevisarDiscoSistema RevisarInicioSistema RevisarRamSistema SelecionarArquivos SensorArmazenamento SetupCatalogo SiteGarlaVio SobreDispositivo VerAjustes VerCatalogo VerDesempenho VerFerramentas VerManutencao VerMemoria VerRecuperacao" },
            { "TextBlock", "CatalogoVazio Cpu DicaBusca Disco Download Espaco EstadoEnergia EstadoGpu EstadoOperacao EstadoOtimizacao EtapaOtimizacao Hardware IndicePainel MemoriaUso Mensagem PercentualOtimizacao Ram ResumoAnalise ResumoComparacao ResumoDiscoSistema ResumoGpuOtimizacao ResumoIndicePainel ResumoLimpeza ResumoMedicoes ResumoRamSistema ResumoSistema ResumoTemporariosOtimizacao SaudacaoInicio SelecaoCatalogo SemApps SemResultados StatusArmazenamento StatusDispositivo StatusInicializacao StatusProcessos StatusRede StatusServicos TemporariosInicio TotalAjustes Upload VersaoMarca VersaoSobre" },
            { "StackPanel", "Inicio Manutencao Desempenho Catalogo SistemaLeve Otimizar Aparencia Explorador Privacidade Jogos Gpu Entrada Energia Memoria Processos Inicializacao Servicos Armazenamento Rede Dispositivo Ferramentas Sobre GrupoExplorador GrupoJogos GrupoPrivacidade GrupoVisual" },
            { "ItemsControl", "Aplicativos ArquivosLimpeza AtalhosJogos ItensExplorador ItensFerramentas ItensJogos ItensPrivacidade ItensSistema ItensVisual ListaAparencia ListaArmazenamento ListaCatalogo ListaComparacao ListaDispositivo ListaExplorador ListaInicializacao ListaJogos ListaMedicoes ListaPrivacidade ListaProcessos ListaRede PlacasGpu" },
            { "TextBox", "Busca BuscaCatalogo CpuMaxAC CpuMaxDC CpuMinAC CpuMinDC JogoGpu LogOperacoes SonoAC SonoDC TelaAC TelaDC" },
            { "Path", "AgulhaPainel AreaCpu AreaDisco AreaRam AreaRede LinhaCpu LinhaDisco LinhaRam LinhaRede Progresso" },
            { "CheckBox", "AceleracaoMouse FiltroTeclado IncluirMemoriaOtimizacao IncluirTemporariosOtimizacao" },
            { "ComboBox", "AtrasoTeclado CategoriaCatalogo JogosGpu PlanoBase" },
            { "TabItem", "AbaComparacao AbaHistorico AbaMedicoes" },
            { "Slider", "TaxaTeclado VelocidadeMouse" },
            { "ListBox", "ListaServicos" },
            { "TabControl", "AbasExecucao" },
            { "Expander", "PainelExecucao" },
            { "RotateTransform", "PonteiroPainel" },
            { "ProgressBar", "ProgressoOtimizacao" },
            { "ScrollViewer", "Rolar" }
        };
        /// <summary>
        /// NovaPagina registers these names itself, so the XAML must not hold them.
        /// </summary>
        const string PaginasDoCodigo = "HardwareMonitor Perfis Mouse Teclado Configuracoes";

        /// <summary>
        /// The markup must be embedded under exactly this name in Licenca's assembly; a missing
        /// resource yields a null stream, and XDocument.Load then throws.
        /// </summary>
        static XDocument Carregar()
        {
            using (var stream = typeof(Licenca).Assembly.GetManifestResourceStream("SelviTec.Painel.xaml"))
                return XDocument.Load(stream);
        }

        /// <summary>
        /// Accepts either x:Name or a plain Name attribute, since both name an element in WPF;
        /// returns null for unnamed elements, which are filtered out below.
        /// </summary>
        static string Nome(XElement e) { return (string)e.Attribute(X + "Name") ?? (string)e.Attribute("Name"); }

        [Fact]
        public void JanelaTemCadaNomeComOTipoQueOCodigoUsa()
        {
            // The lookup keeps duplicates, so the Single calls below fail when a name appears
            // twice or not at all.
            var nomes = Carregar().Descendants().Where(e => Nome(e) != null).ToLookup(Nome);
            // The first 22 StackPanel names are the pages, followed by the five code-built ones.
            // The four Grupo names after them are not pages and get no Nav button, which gives 27
            // RadioButton names in all.
            var paginas = Nomes[2, 1].Split(' ').Take(22).Concat(PaginasDoCodigo.Split(' '));
            // Flattens each row into name and type pairs, e.g. the Path row yields
            // AgulhaPainel:Path, then appends NavInicio through NavConfiguracoes as RadioButton.
            var esperados = Enumerable.Range(0, Nomes.GetLength(0))
                .SelectMany(i => Nomes[i, 1].Split(' ').Select(n => new { Nome = n, Tipo = Nomes[i, 0] }))
                .Concat(paginas.Select(p => new { Nome = "Nav" + p, Tipo = "RadioButton" }));
            foreach (var item in esperados)
                Assert.Equal(item.Nome + ":" + item.Tipo, item.Nome + ":" + nomes[item.Nome].Single().Name.LocalName);
            // These names must not appear in the markup, so they cannot clash with the names
            // NovaPagina registers.
            foreach (var nome in PaginasDoCodigo.Split(' '))
                Assert.Empty(nomes[nome]);
            // NovaPagina adds its pages to Inicio's parent, cast to Grid.
            Assert.Equal("Grid", nomes["Inicio"].Single().Parent.Name.LocalName);
            // Past one wrapper element, such as a RenderTransform property element, the rotation's
            // grandparent must be the element named AgulhaPainel. This means the transform must
            // sit directly on the needle.
            Assert.Equal("AgulhaPainel", Nome(nomes["PonteiroPainel"].Single().Parent.Parent));
        }

        [Fact]
        public void JanelaDefineOsRecursosQueOCodigoProcuraOuTroca()
        {
            var documento = Carregar();
            // Only direct children of Window.Resources that carry x:Key are indexed; ToDictionary
            // throws on a repeated key, so a duplicate also fails the test.
            var recursos = documento.Root.Element(P + "Window.Resources").Elements()
                .Where(e => e.Attribute(X + "Key") != null).ToDictionary(e => (string)e.Attribute(X + "Key"));
            // TargetType is compared as bare text, so it must be written as the plain type name
            // for these to match.
            Assert.Equal("Button", (string)recursos["Botao"].Attribute("TargetType"));
            Assert.Equal("Border", (string)recursos["Cartao"].Attribute("TargetType"));
            // Any element whose local name ends in Brush passes, such as SolidColorBrush or
            // LinearGradientBrush.
            Assert.EndsWith("Brush", recursos["Fundo"].Name.LocalName);
            Assert.EndsWith("Brush", recursos["Painel"].Name.LocalName);
            // The theme replaces Fundo and Painel, which only dynamic lookups follow.
            var texto = documento.ToString();
            Assert.Contains("{DynamicResource Fundo}", texto);
            Assert.Contains("{DynamicResource Painel}", texto);
            Assert.DoesNotContain("{StaticResource Fundo}", texto);
            Assert.DoesNotContain("{StaticResource Painel}", texto);
        }
    }
}
