/*
 * Builds three pages of the panel and wires up their actions: exporting and importing profiles,
 * interface preferences kept in the current user's registry, and a grid of maintenance tools.
 * Exporting reads each entry of `ajustes` through its Ler method and writes a JSON file. Importing
 * parses that file against the current titles and applies each value through
 * IAjusteConfiguravel.Configurar inside ExecutarOperacao. Interface choices are read from the
 * registry while a page is built and written back from button and checkbox handlers. Every
 * confirmed maintenance tool passes through ManutencaoConfirmada, which checks the busy flag,
 * administrator access and user confirmation before anything runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace SelviTec
{
    internal sealed partial class Painel
    {
        /// <summary>
        /// Window used as the owner of the file dialogs and message boxes, and whose Resources the
        /// theme replaces; only this class can assign it.
        /// </summary>
        internal Window Janela { get; private set; }
        /// <summary>
        /// Adds four actions to the profiles page, each button calling the given method directly.
        /// </summary>
        private void ConfigurarPerfis()
        {
            var pagina = NovaPagina("Perfis", "Perfis", "Pacotes de ajustes e perfis personalizados. Importe somente perfis compatíveis com o catálogo do Hyper.");
            AdicionarAcao(pagina, "PC Fast", "Energia adaptada ao PC, GPU por jogo, entrada e preferências do Windows. A limpeza segue as opções marcadas no painel.", OtimizarPC);
            AdicionarAcao(pagina, "Padrão anterior", "Restaura as preferências salvas pelo Hyper. Arquivos excluídos definitivamente não são recuperados.", RestaurarTudo);
            AdicionarAcao(pagina, "Salvar perfil personalizado…", "Exporta as preferências atuais lidas do Windows. Energia e executáveis de jogos não são incluídos.", SalvarPerfil);
            AdicionarAcao(pagina, "Importar perfil…", "Mostra as preferências encontradas e pede confirmação antes de aplicar.", ImportarPerfil);
        }
        private void SalvarPerfil()
        {
            // The filter only matches the double extension .hyper.json, so the suggested name
            // already carries it.
            var caixa = new SaveFileDialog { FileName = "PC Fast.hyper.json", Filter = "Perfil Hyper|*.hyper.json" };
            // ShowDialog returns a nullable bool; cancel or closing the dialog gives false or
            // null, and nothing is written.
            if (caixa.ShowDialog(Janela) != true) return;
            try
            {
                var valores = new Dictionary<string, bool>();
                // Each tweak is read on its own so that one that throws is skipped instead of
                // aborting the whole export.
                foreach (var linha in ajustes)
                {
                    try
                    {
                        // The second output of Ler is required by its signature but not used here.
                        bool basica;
                        bool? ativo = linha.Ajuste.Ler(out basica);
                        // A null reading means the state is unknown and is left out; a duplicate
                        // title makes Add throw, which the inner catch swallows, so only the first
                        // entry with that title is kept.
                        if (ativo.HasValue) valores.Add(linha.Titulo, ativo.Value);
                    }
                    catch { }
                }
                // An export with no values is refused; the outer catch shows this text to the
                // user.
                if (valores.Count == 0) throw new InvalidOperationException("Nenhuma preferência disponível para salvar.");
                // Written shape is an object with Formato, Nome and Ajustes, where Ajustes maps
                // each title to true or false; UTF8Encoding(true) writes a byte-order mark.
                File.WriteAllText(caixa.FileName, new JavaScriptSerializer().Serialize(new Dictionary<string, object>
                {
                    {"Formato", "HyperPerfil1"}, {"Nome", "PC Fast"}, {"Ajustes", valores}
                }), new UTF8Encoding(true));
                // The count is the number of values actually stored, which can be lower than the
                // number of tweaks.
                MostrarMensagem("Perfil PC Fast salvo com " + valores.Count + " preferências lidas do Windows.");
            }
            catch (Exception ex) { MostrarMensagem(ex.Message); }
        }
        private void ImportarPerfil()
        {
            var caixa = new OpenFileDialog { Filter = "Perfil Hyper|*.hyper.json", CheckFileExists = true };
            if (caixa.ShowDialog(Janela) != true) return;
            try
            {
                // Files larger than 262144 bytes (256 KiB) are rejected before the whole text is
                // read into memory.
                if (new FileInfo(caixa.FileName).Length > 262144L) throw new InvalidOperationException("Arquivo muito grande.");
                // Parsing gets the file text plus the titles currently in `ajustes`; each
                // resulting key is looked up later with Single, so it has to match exactly one
                // current title.
                var valores = PerfisHyper.Ler(File.ReadAllText(caixa.FileName), ajustes.Select(a => a.Titulo).ToArray());
                // Each preference is listed as title followed by Ativar or Desativar; any answer
                // other than OK returns before anything changes.
                if (MessageBox.Show(Janela, "PC Fast · Aplicar estas preferências?\n\n" + string.Join("\n", valores.Select(v => v.Key + ": " + (v.Value ? "Ativar" : "Desativar"))), "Executar perfil PC Fast", MessageBoxButton.OKCancel) != MessageBoxResult.OK) return;
                // The delegate receives a log callback from ExecutarOperacao and reports each item
                // through it.
                ExecutarOperacao("Executar perfil PC Fast", delegate(Action<string> log)
                {
                    // Failures are counted rather than thrown at once, so one bad item does not
                    // stop the remaining ones from being applied.
                    int falhas = 0;
                    foreach (var valor in valores)
                    {
                        // Single is outside the per-item try, so a key with no matching title, or
                        // with two, ends the loop; the `as` cast yields null for tweaks that
                        // cannot be set individually.
                        var ajuste = ajustes.Single(x => x.Titulo == valor.Key).Ajuste as IAjusteConfiguravel;
                        // A null cast is turned into a counted failure instead of being skipped
                        // silently.
                        try { if (ajuste == null) throw new InvalidOperationException("Ajuste sem configuração individual."); ajuste.Configurar(valor.Value); log(valor.Key + " · conferido"); }
                        catch (Exception ex) { falhas++; log(valor.Key + " · " + ex.Message); }
                    }
                    // Thrown only after every item was tried, so the operation ends as failed; for
                    // example, 2 failures out of 5 reports "2 preferências precisam de revisão".
                    if (falhas > 0) throw new InvalidOperationException(falhas + " preferências precisam de revisão.");
                });
            }
            catch (Exception ex) { MostrarMensagem("Perfil não aplicado. " + ex.Message); }
        }
        /// <summary>
        /// Cards are added in this order: language, appearance, startup, updates, license, about,
        /// restore, history; the saved theme is applied last.
        /// </summary>
        private void ConfigurarPreferenciasHyper()
        {
            var pagina = NovaPagina("Configuracoes", "Configurações", "Aparência e opções locais do Hyper.");
            var idioma = new StackPanel();
            idioma.Children.Add(NovoTexto("Idioma da interface", 20));
            var botoesIdioma = new WrapPanel();
            botoesIdioma.Children.Add(NovoBotao("Português (Brasil)", delegate{ AlterarIdioma(false); }));
            botoesIdioma.Children.Add(NovoBotao("English", delegate{ AlterarIdioma(true); }));
            idioma.Children.Add(botoesIdioma);
            pagina.Children.Add(NovoCartao(idioma));
            var tema = new StackPanel();
            tema.Children.Add(NovoTexto("Aparência", 20));
            var botoesTema = new WrapPanel();
            foreach (var nome in new[]{"Azul", "Escuro"})
            {
                // Each foreach iteration captures its own `nome`, so every button applies its own
                // theme name.
                botoesTema.Children.Add(NovoBotao(nome, delegate { AplicarTemaHyper(nome, true); }));
            }
            tema.Children.Add(botoesTema);
            // A missing value defaults to 1, and any non-zero number counts as on; a missing key
            // or a read error leaves efeitosHyper as it was.
            try { using (var chave = Registry.CurrentUser.OpenSubKey(@"Software\SelviTec\Interface")) if (chave != null) efeitosHyper = Convert.ToInt32(chave.GetValue("Efeitos", 1)) != 0; } catch { }
            // The initial state is set before the handlers are attached, so building the page does
            // not write to the registry.
            var efeitos = new CheckBox { Content = "Transições entre as telas do Hyper", IsChecked = efeitosHyper, Foreground = Brushes.White, Margin = new Thickness(0,8,0,10) };
            Action<bool> salvarEfeitos = delegate(bool valor)
            {
                // The field is updated before the write, so the in-memory setting changes even
                // when saving to the registry fails.
                efeitosHyper = valor;
                try { using (var chave = Registry.CurrentUser.CreateSubKey(@"Software\SelviTec\Interface")) chave.SetValue("Efeitos", valor ? 1 : 0); }
                catch (Exception ex) { MostrarMensagem(ex.Message); }
            };
            efeitos.Checked += delegate { salvarEfeitos(true); };
            efeitos.Unchecked += delegate { salvarEfeitos(false); };
            tema.Children.Add(efeitos);
            pagina.Children.Add(NovoCartao(tema));
            var inicio = new StackPanel();
            inicio.Children.Add(NovoTexto("Inicialização", 20));
            inicio.Children.Add(NovoTexto("Abrir o Hyper ao entrar nesta conta do Windows. A inicialização usa as permissões normais da conta e mostra a janela do programa.", 14));
            var opcao = new CheckBox { Content = "Iniciar com o Windows", Foreground = Brushes.White };
            // Startup counts as enabled whenever the value exists, whatever path it holds; any
            // read error shows the box unchecked.
            try { using (var chave = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run")) opcao.IsChecked = chave != null && chave.GetValue("Hyper.GarlaVio") != null; }
            catch { opcao.IsChecked = false; }
            Action<bool> configurarInicio = delegate(bool valor)
            {
                try
                {
                    using (var processo = Process.GetCurrentProcess())
                    using (var chave = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                    {
                        // Stores the full path of the running executable in quotes, so paths
                        // containing spaces still launch correctly.
                        if (valor) chave.SetValue("Hyper.GarlaVio", "\"" + processo.MainModule.FileName + "\"");
                        else chave.DeleteValue("Hyper.GarlaVio", false);
                    }
                    MostrarMensagem("Inicialização do Hyper atualizada.");
                }
                catch (Exception ex) { MostrarMensagem(ex.Message); }
            };
            // Handlers are attached after IsChecked is set, so only user toggles change the Run
            // key.
            opcao.Checked += delegate { configurarInicio(true); };
            opcao.Unchecked += delegate { configurarInicio(false); };
            inicio.Children.Add(opcao);
            pagina.Children.Add(NovoCartao(inicio));
            AdicionarAcao(pagina, "Atualizações", "Consulte as novidades e versões no site da GarlaVio. Esta versão não baixa nem instala atualizações automaticamente.", delegate { AbrirConfiguracao("https://www.garlavio.com.br"); });
            var licenca = new StackPanel();
            licenca.Children.Add(NovoTexto("Conexão da licença", 20));
            licenca.Children.Add(NovoTexto("Compartilha com a GarlaVio somente o titular, o nome deste PC, a versão e a última conexão. O Hyper continua funcionando offline. Desligar interrompe os próximos envios; os registros anteriores permanecem na central.", 14));
            var conexao = new CheckBox { Content = "Informar a última conexão deste PC", Foreground = Brushes.White };
            // Checked only when InformarConexao equals exactly 1; a missing key, a missing value
            // (default 0) or an error leaves the box unchecked.
            try { using (var chave = Registry.CurrentUser.OpenSubKey(@"Software\SelviTec\Licenca")) conexao.IsChecked = chave != null && Convert.ToInt32(chave.GetValue("InformarConexao", 0)) == 1; } catch { }
            // Each toggle is passed to ConexaoLicenca.Configurar, which does the saving itself;
            // nothing here writes the InformarConexao value read above.
            conexao.Checked += delegate { ConexaoLicenca.Configurar(true); };
            conexao.Unchecked += delegate { ConexaoLicenca.Configurar(false); };
            licenca.Children.Add(conexao);
            pagina.Children.Add(NovoCartao(licenca));
            var sobre = new StackPanel();
            sobre.Children.Add(NovoTexto("Hyper · GarlaVio", 20));
            // The version text comes from the assembly metadata of this class.
            sobre.Children.Add(NovoTexto("Versão " + typeof(Painel).Assembly.GetName().Version + "\nOs ajustes são salvos nesta conta do Windows. Não é necessário login ou assinatura para executar o Hyper.", 14));
            sobre.Children.Add(NovoBotao("www.garlavio.com.br", delegate{ AbrirConfiguracao("https://www.garlavio.com.br"); }));
            pagina.Children.Add(NovoCartao(sobre));
            AdicionarAcao(pagina, "Segurança e restauração", "Abra a proteção do sistema para criar ou consultar pontos de restauração. As cópias dos ajustes do Hyper ficam disponíveis em Restaurar alterações.", delegate{ AbrirConfiguracao(Path.Combine(Environment.SystemDirectory, "SystemPropertiesProtection.exe")); });
            // Only expands the history panel; clicking again does not collapse it.
            AdicionarAcao(pagina, "Histórico da execução", "Mostra os detalhes somente quando você escolher abrir.", delegate{ Obter<Expander>("PainelExecucao").IsExpanded = true; });
            // Applied with salvar false, so building the page neither rewrites the value nor shows
            // a message; "Azul" is the default, and errors are ignored.
            try { using (var chave = Registry.CurrentUser.OpenSubKey(@"Software\SelviTec\Interface")) if (chave != null) AplicarTemaHyper(Convert.ToString(chave.GetValue("Tema", "Azul")), false); } catch { }
        }
        /// <summary>
        /// Only the exact string "Escuro" selects the dark palette; any other name, including an
        /// unknown stored value, gets the blue one. Replaces the Fundo and Painel brushes in the
        /// window's resources, and saves and reports only when salvar is true.
        /// </summary>
        private void AplicarTemaHyper(string tema, bool salvar)
        {
            bool escuro = tema == "Escuro";
            // The gradient runs from (0, .8) near the bottom-left to the top-right corner (1, 0),
            // with stops at 0, .52 and 1.
            var fundo = new LinearGradientBrush { StartPoint = new Point(0,.8), EndPoint = new Point(1,0) };
            fundo.GradientStops.Add(new GradientStop(escuro ? Color.FromRgb(8,17,31) : Color.FromRgb(10,52,77), 0));
            fundo.GradientStops.Add(new GradientStop(escuro ? Color.FromRgb(13,24,43) : Color.FromRgb(20,46,118), .52));
            fundo.GradientStops.Add(new GradientStop(escuro ? Color.FromRgb(8,17,31) : Color.FromRgb(12,29,77), 1));
            Janela.Resources["Fundo"] = fundo;
            Janela.Resources["Painel"] = new SolidColorBrush(escuro ? Color.FromRgb(18,32,51) : Color.FromRgb(28,53,109));
            // The name is stored exactly as received, so a later page build reapplies it through
            // the same Escuro check.
            if (salvar) { try { using (var chave = Registry.CurrentUser.CreateSubKey(@"Software\SelviTec\Interface")) chave.SetValue("Tema", tema); MostrarMensagem("Tema " + tema + " aplicado e salvo."); } catch (Exception ex) { MostrarMensagem(ex.Message); } }
        }
        /// <summary>
        /// Sets the static language flag, reapplies the texts to the window, then stores the
        /// culture name "en-US" or "pt-BR"; the confirmation uses the newly chosen language.
        /// </summary>
        private void AlterarIdioma(bool ingles)
        {
            Idioma.Ingles = ingles;
            Idioma.Aplicar(Janela);
            try { using (var chave = Registry.CurrentUser.CreateSubKey(@"Software\SelviTec\Interface")) chave.SetValue("Idioma", ingles ? "en-US" : "pt-BR"); MostrarMensagem(ingles ? "Language saved: English." : "Idioma salvo: Português (Brasil)."); }
            catch (Exception ex) { MostrarMensagem(ex.Message); }
        }
        /// <summary>
        /// Forwards to Idioma.Cultura, so it follows whatever language AlterarIdioma last set.
        /// </summary>
        private static CultureInfo Cultura { get { return Idioma.Cultura; } }
        /// <summary>
        /// Appends to the existing Manutencao page, so that page must already exist, and calling
        /// this again would add every card a second time.
        /// </summary>
        private void ConfigurarManutencaoExtra()
        {
            var pagina = Obter<StackPanel>("Manutencao");
            pagina.Children.Add(NovoTexto("Rede, dispositivos e aplicativos", 22));
            var ferramentas = new WrapPanel();
            pagina.Children.Add(ferramentas);
            // Each tool becomes a 300-wide card with a title, a description and an Executar
            // button; the right and bottom margins space the cards in the wrap panel.
            Action<string, string, Action> adicionar = delegate(string titulo, string descricao, Action acao)
            {
                var painel = new StackPanel{Width=300};
                painel.Children.Add(NovoTexto(titulo, 18));
                painel.Children.Add(NovoTexto(descricao, 13));
                painel.Children.Add(NovoBotao("Executar", acao));
                var cartao = NovoCartao(painel);
                cartao.Margin = new Thickness(0,0,12,12);
                ferramentas.Children.Add(cartao);
            };
            adicionar("Renovar endereço IP", "Solicita renovação DHCP. Pode interromper a conexão por alguns segundos.", delegate
            {
                // No administrator check for DHCP renewal, but the busy check and confirmation
                // still apply.
                ManutencaoConfirmada("Renovar endereço IP", "A conexão poderá cair por alguns segundos.", false, delegate(Action<string> log){ ComandoManutencao.Executar("ipconfig.exe", "/renew", log); });
            });
            adicionar("Redefinir rede", "Redefine Winsock e TCP/IP. Requer administrador e reinicialização; redes com IP fixo podem precisar de reconfiguração.", delegate
            {
                // Both netsh commands run in turn inside a single operation, winsock reset first
                // and then the IP reset.
                ManutencaoConfirmada("Redefinir rede", "Requer reiniciar o PC. Registre suas configurações de IP fixo antes de continuar.", true, delegate(Action<string> log){ ComandoManutencao.Executar("netsh.exe", "winsock reset", log); ComandoManutencao.Executar("netsh.exe", "int ip reset", log); });
            });
            adicionar("Reiniciar impressão", "Reinicia o spooler sem apagar os documentos da fila.", delegate
            {
                // Windows services are addressed by their service name, not by their display name.
                ReiniciarServico("Spooler", "Reiniciar impressão");
            });
            adicionar("Reiniciar áudio", "Reinicia o serviço de áudio. A reprodução será interrompida por instantes.", delegate
            {
                ReiniciarServico("Audiosrv", "Reiniciar áudio");
            });
            adicionar("Reiniciar Bluetooth", "Reinicia o suporte Bluetooth. Dispositivos podem desconectar temporariamente.", delegate
            {
                ReiniciarServico("bthserv", "Reiniciar Bluetooth");
            });
            adicionar("Reiniciar Windows Explorer", "Reabre a barra de tarefas e a área de trabalho. As janelas de pastas podem fechar.", delegate
            {
                ManutencaoConfirmada("Reiniciar Explorer", "Janelas de pastas podem fechar e a barra de tarefas piscará. Seus aplicativos continuam abertos.", false, ComandoManutencao.ReiniciarExplorer);
            });
            adicionar("Atualizar ícones", "Solicita ao Windows que atualize os ícones exibidos.", delegate
            {
                ManutencaoConfirmada("Atualizar ícones", "Os ícones da área de trabalho poderão piscar.", false, delegate(Action<string> log){ ComandoManutencao.Executar("ie4uinit.exe", "-show", log); });
            });
            adicionar("Procurar hardware", "Solicita nova detecção de dispositivos conectados.", delegate
            {
                ManutencaoConfirmada("Procurar alterações de hardware", "Requer administrador.", true, delegate(Action<string> log){ ComandoManutencao.Executar("pnputil.exe", "/scan-devices", log); });
            });
            adicionar("Reparar cache da Microsoft Store", "Abre a ferramenta WSReset do Windows para reparar o cache da loja.", delegate
            {
                // Opened directly, with no confirmation and no busy check.
                AbrirConfiguracao(Path.Combine(Environment.SystemDirectory, "WSReset.exe"));
            });
            adicionar("Redefinir Windows Update", "Reinicia os componentes e renomeia os caches como cópias. O Windows baixa novamente o necessário.", delegate
            {
                ManutencaoConfirmada("Redefinir Windows Update", "Feche o Windows Update. Os caches antigos serão preservados em pastas com sufixo Hyper; não execute durante uma atualização em andamento.", true, ComandoManutencao.RedefinirUpdate);
            });
            adicionar("Tela preta ou vídeo congelado", "O atalho Win + Ctrl + Shift + B solicita ao Windows uma reinicialização do driver gráfico.", delegate
            {
                // Only shows instructions; nothing is run by the program.
                MessageBox.Show(Janela, "Pressione Win + Ctrl + Shift + B. A tela poderá piscar e o Windows emitirá um sinal. Seus aplicativos permanecem abertos.", "Hyper · Driver de vídeo");
            });
        }
        /// <summary>
        /// The checks run in this order: busy flag, then administrator access, then confirmation.
        /// executando is only read here, so a second tool is refused while one is still running.
        /// </summary>
        private void ManutencaoConfirmada(string titulo, string detalhe, bool admin, Action<Action<string>> acao)
        {
            if (executando) { MostrarMensagem("Aguarde a operação atual terminar."); return; }
            if (admin && !TemAcessoAdministrador()) { MostrarMensagem("Use Abrir como administrador para esta ferramenta."); return; }
            if (MessageBox.Show(Janela, detalhe + "\n\nExecutar agora?", "Hyper · " + titulo, MessageBoxButton.OKCancel, MessageBoxImage.Information) != MessageBoxResult.OK) return;
            ExecutarOperacao(titulo, acao);
        }
        private void ReiniciarServico(string nome, string titulo)
        {
            // Every service restart requires administrator access and shows the same generic
            // warning, whichever service it is.
            ManutencaoConfirmada(titulo, "O serviço será interrompido e reiniciado. Dispositivos relacionados podem desconectar.", true, delegate(Action<string> log){ ComandoManutencao.ReiniciarServico(nome, log); });
        }
    }
}
