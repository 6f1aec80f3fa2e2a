/*
 * Builds the app's tool windows: mouse test, monitor test, network test, resource overlay, GPU
 * comparison, game library, capture and security. Each Abrir method gets a styled, owned window
 * from CriarJanela and fills the scrolling StackPanel from CriarConteudo with Texto and Botao
 * elements. Each window keeps its working state in locals captured by its event lambdas, so
 * windows share nothing except the static janelaMouse reference. The mouse test counts raw input
 * movement through a window hook, the monitor test drives a canvas from the render loop, and the
 * network test runs pings asynchronously on the UI thread. Settings pages, folders and web pages
 * are all opened through Abrir.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SelviTec
{
    // Janelas próprias das ferramentas do Hyper; canal bruto do mouse usado na janela de teste.
    internal static class FerramentasJanela
    {
        /// <summary>
        /// Holds the open mouse-test window so AbrirMouse reuses it instead of registering raw
        /// input a second time; its Closed handler sets this back to null.
        /// </summary>
        private static Window janelaMouse;
        /// <summary>
        /// Uses sequential layout so the array can be passed straight to RegisterRawInputDevices,
        /// whose size argument is computed from Marshal.SizeOf of this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)] private struct RawDevice { public ushort Pagina; public ushort Uso; public uint Flags; public IntPtr Destino; }
        [DllImport("user32.dll", SetLastError=true)] private static extern bool RegisterRawInputDevices(RawDevice[] dispositivos, uint numero, uint tamanho);
        /// <summary>
        /// The hook calls this twice per message: first with a null buffer to learn the size, then
        /// with an allocated buffer to copy the data.
        /// </summary>
        [DllImport("user32.dll")] private static extern uint GetRawInputData(IntPtr entrada, uint comando, IntPtr dados, ref uint tamanho, uint cabecalho);
        /// <summary>
        /// CriarJanela does not check the return value of this call.
        /// </summary>
        [DllImport("dwmapi.dll")] private static extern int DwmSetWindowAttribute(IntPtr janela, int atributo, ref int valor, int tamanho);

        /// <summary>
        /// Every tool window, including the monitor test screen and the overlay, is created here.
        /// They all share the title prefix, a minimum size of 480 by 360, the gradient background,
        /// white text and the styles below. Callers can lower the minimums afterwards, as the
        /// overlay does.
        /// </summary>
        internal static Window CriarJanela(Window dona, string titulo, double largura, double altura)
        {
            var janela = new Window { Owner=dona, Title="Hyper · "+Idioma.Texto(titulo), Width=largura, Height=altura, MinWidth=480, MinHeight=360, WindowStartupLocation=WindowStartupLocation.CenterOwner, Background=new LinearGradientBrush(Color.FromRgb(9,43,65), Color.FromRgb(18,39,100),25), Foreground=Brushes.White, FontFamily=new FontFamily("Segoe UI") };
            // The icon is copied only when an owner exists, so a null owner does not throw.
            if (dona != null) janela.Icon = dona.Icon;
            // Styles keyed only by type apply to every Button, Expander and TextBox in the window.
            // The Button template draws a rounded border whose opacity drops to 0.45 when disabled
            // and 0.8 under the mouse.
            janela.Resources = (ResourceDictionary)System.Windows.Markup.XamlReader.Parse("<ResourceDictionary xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>\n                <Style TargetType='Button'><Setter Property='Background' Value='#0879E8'/><Setter Property='Foreground' Value='White'/><Setter Property='Padding' Value='16,9'/><Setter Property='Template'><Setter.Value><ControlTemplate TargetType='Button'><Border x:Name='B' Background='{TemplateBinding Background}' BorderBrush='#3196D8' BorderThickness='1' CornerRadius='7' Padding='{TemplateBinding Padding}'><ContentPresenter HorizontalAlignment='Center' VerticalAlignment='Center'/></Border><ControlTemplate.Triggers><Trigger Property='IsEnabled' Value='False'><Setter TargetName='B' Property='Opacity' Value='0.45'/></Trigger><Trigger Property='IsMouseOver' Value='True'><Setter TargetName='B' Property='Opacity' Value='0.8'/></Trigger></ControlTemplate.Triggers></ControlTemplate></Setter.Value></Setter></Style>\n                <Style TargetType='Expander'><Setter Property='Foreground' Value='White'/></Style>\n                <Style TargetType='TextBox'><Setter Property='Foreground' Value='White'/><Setter Property='CaretBrush' Value='White'/><Setter Property='Background' Value='#0A1B39'/><Setter Property='BorderBrush' Value='#326299'/></Style>\n                </ResourceDictionary>");
            // The native handle exists only from SourceInitialized on, so DWM attribute 20 is set
            // to 1 here. A missing DLL or export is swallowed so the window still opens.
            janela.SourceInitialized += (s,e) => { try { int escuro = 1; DwmSetWindowAttribute(new System.Windows.Interop.WindowInteropHelper(janela).Handle, 20, ref escuro, 4); } catch (DllNotFoundException) { } catch (EntryPointNotFoundException) { } };
            return janela;
        }
        /// <summary>
        /// The margin of 8 above and below spaces stacked paragraphs, and wrapping lets long help
        /// texts fit the window width.
        /// </summary>
        internal static TextBlock Texto(string texto, double tamanho=14) => new TextBlock { Text=Idioma.Texto(texto), FontSize=tamanho, TextWrapping=TextWrapping.Wrap, Margin=new Thickness(0,8,0,8) };
        /// <summary>
        /// Adapts a parameterless action to Click. Callers that need async handlers pass an empty
        /// action and attach their own Click handler, as the network and library windows do.
        /// </summary>
        internal static Button Botao(string nome, Action acao) { var b=new Button{Content=nome,Background=new SolidColorBrush(Color.FromRgb(0,111,230)),Foreground=Brushes.White,Padding=new Thickness(16,9,16,9),Margin=new Thickness(0,8,8,8),Cursor=System.Windows.Input.Cursors.Hand}; b.Click+=(s,e)=>acao(); return b; }
        /// <summary>
        /// Returns the inner panel while the window's content becomes a ScrollViewer around it, so
        /// long content scrolls vertically.
        /// </summary>
        private static StackPanel CriarConteudo(Window janela) { var p=new StackPanel{Margin=new Thickness(24)}; janela.Content=new ScrollViewer{Content=p,VerticalScrollBarVisibility=ScrollBarVisibility.Auto}; return p; }

        /// <summary>
        /// Opens at most one mouse test at a time. A message hook counts raw movement events for
        /// the window, and a timer turns the count into a rate once per second.
        /// </summary>
        internal static void AbrirMouse(Window dona)
        {
            if(janelaMouse!=null) { janelaMouse.Activate(); return; }
            var janela=CriarJanela(dona,"Teste do mouse",900,620); janelaMouse=janela; var p=CriarConteudo(janela);
            p.Children.Add(Texto("Teste do mouse",26));
            p.Children.Add(Texto("Mova o mouse continuamente dentro da área abaixo. A taxa conta os eventos de movimento recebidos em janelas de pelo menos um segundo; não mede a latência do clique nem altera o polling rate.",14));
            TextBlock leitura=Texto("Aguardando movimento…",24); p.Children.Add(leitura);
            Border area=new Border{Background=new SolidColorBrush(Color.FromRgb(8,23,43)),Height=300,BorderBrush=Brushes.DeepSkyBlue,BorderThickness=new Thickness(1),Child=Texto("   Faça círculos contínuos aqui por cinco segundos.",18)}; p.Children.Add(area);
            // These are shared by the hook, the timer and the reset button. contagem counts events
            // since the last tick, total adds up all ticks, maximo keeps the best rate, and tempo
            // measures the real interval between ticks.
            long contagem=0,total=0; double maximo=0; var tempo=Stopwatch.StartNew();
            var timer=new System.Windows.Threading.DispatcherTimer{Interval=TimeSpan.FromSeconds(1)};
            // The rate divides by the measured interval, not the nominal second: 950 events over
            // 1.02 s give about 931 Hz, which also becomes the maximum if it is higher. The count
            // is then added to total and cleared.
            timer.Tick+=(s,e)=>{double seg=tempo.Elapsed.TotalSeconds;tempo.Restart();double hz=contagem/seg;total+=contagem;contagem=0;maximo=Math.Max(maximo,hz);leitura.Text=string.Format(System.Globalization.CultureInfo.GetCultureInfo("pt-BR"),"{0:N0} Hz recebidos · máximo {1:N0} Hz · {2:N0} eventos",hz,maximo,total);};
            // Resetting also restarts the stopwatch, so the next tick divides only by the time
            // since the reset.
            p.Children.Add(Botao("Zerar",()=>{ contagem=total=0;maximo=0;tempo.Restart();leitura.Text="Aguardando movimento…";}));
            // fonte is assigned in SourceInitialized and read on close to remove this hook.
            HwndSource fonte=null; HwndSourceHook hook=(IntPtr hwnd,int msg,IntPtr wparam,IntPtr lparam,ref bool handled)=>{
                // Events count only while the pointer is over the test area; raw messages arriving
                // at other moments are ignored.
                if(msg==0xFF && area.IsMouseOver)
                {
                    // The header size depends on pointer width, 24 bytes in a 64-bit process and
                    // 16 in a 32-bit one; the same value is passed as the header-size argument.
                    uint tam=0; uint cabecalho=(uint)(IntPtr.Size==8?24:16);
                    // The size query must succeed and report at least header plus 24 bytes, so the
                    // reads at header+12 and header+16 stay inside the buffer. On 64-bit that is
                    // 48 bytes minimum, with the last read ending at byte 44. Sizes above 1024 are
                    // skipped.
                    if(GetRawInputData(lparam,0x10000003,IntPtr.Zero,ref tam,cabecalho)==0 && tam>=cabecalho+24 && tam<=1024)
                    {
                        // The unmanaged buffer is freed in the finally block even if a read
                        // throws.
                        IntPtr dados=Marshal.AllocHGlobal((int)tam);
                        try
                        {
                            // The movement fields are read only if the copy returns exactly the
                            // reported size and the first header field is zero.
                            if(GetRawInputData(lparam,0x10000003,dados,ref tam,cabecalho)==tam && Marshal.ReadInt32(dados)==0)
                            {
                                // The two 32-bit values at header+12 and header+16 are taken as
                                // horizontal and vertical movement.
                                int dx=Marshal.ReadInt32(dados,(int)cabecalho+12), dy=Marshal.ReadInt32(dados,(int)cabecalho+16);
                                // Records whose movement is zero on both axes are not counted.
                                if(dx!=0 || dy!=0) contagem++;
                            }
                        }
                        finally { Marshal.FreeHGlobal(dados); }
                    }
                }
                // Returning zero without setting handled leaves normal processing of every message
                // to WPF.
                return IntPtr.Zero;
            };
            // Registration must wait for the native handle because the device record names this
            // window as destination.
            janela.SourceInitialized+=(s,e)=>{
                fonte=HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(janela).Handle); fonte.AddHook(hook);
                var dispositivos=new[]{new RawDevice{Pagina=1,Uso=2,Destino=fonte.Handle}};
                // If registration fails, the timer never starts, so the readout keeps the failure
                // text instead of showing 0 Hz.
                if(!RegisterRawInputDevices(dispositivos,1,(uint)Marshal.SizeOf(typeof(RawDevice)))) { leitura.Text="O Windows não disponibilizou os eventos do mouse."; return; }
                timer.Start();
            };
            // The close order is: clear the static reference so a new test can open, stop the
            // timer, and remove the hook if it was added. Finally the same page and usage are
            // registered again with flag 1 and no destination, and the result is ignored.
            janela.Closed+=(s,e)=>{janelaMouse=null;timer.Stop();if(fonte!=null)fonte.RemoveHook(hook);RegisterRawInputDevices(new[]{new RawDevice{Pagina=1,Uso=2,Flags=0x00000001}},1,(uint)Marshal.SizeOf(typeof(RawDevice)));};
            janela.Show();
        }
        /// <summary>
        /// A launcher window; each test button opens a separate test window owned by it.
        /// </summary>
        internal static void AbrirMonitor(Window dona)
        {
            var janela=CriarJanela(dona,"Teste de monitor",820,530); var p=CriarConteudo(janela);
            p.Children.Add(Texto("Teste de monitor",26));
            p.Children.Add(Texto("Teste local de cores, uniformidade e movimento. Escolha a tela arrastando a janela de teste para o monitor desejado antes de maximizar. Esc sai; Espaço alterna as cores. A animação não certifica o tempo de resposta do painel.",14));
            p.Children.Add(Botao("Cores e pixels",()=>TelaMonitor(janela,false)));
            p.Children.Add(Botao("Movimento",()=>TelaMonitor(janela,true)));
            p.Children.Add(Botao("Configurar resolução e taxa de atualização",()=>Abrir("ms-settings:display-advanced")));
            janela.Show();
        }
        /// <summary>
        /// In colour mode only the background changes. In motion mode a white 120 by 90 rectangle
        /// crosses the canvas, moved on every WPF render pass.
        /// </summary>
        private static void TelaMonitor(Window dona, bool movimento)
        {
            var tela=CriarJanela(dona,"Esc para sair · Espaço muda a cor",960,600); var area=new Canvas{Background=Brushes.Black}; tela.Content=area;
            // cor indexes cores and starts at black, matching the initial canvas background.
            Brush[] cores={Brushes.Black,Brushes.White,Brushes.Red,Brushes.Green,Brushes.Blue,Brushes.Gray}; int cor=0;
            var objeto=new Rectangle{Width=120,Height=90,Fill=Brushes.White}; var etiqueta=Texto("Esc: sair · Espaço: cor · Duplo clique: tela cheia",16);
            etiqueta.Foreground=Brushes.DeepSkyBlue; area.Children.Add(etiqueta);
            if(movimento) area.Children.Add(objeto); var tempo=Stopwatch.StartNew();
            long quadros=0;
            // Position comes from elapsed time, not frame count, so speed stays at 960 px/s
            // whatever the render rate. The path is the width plus 120 and starts at -120, so the
            // rectangle enters fully from the left. With 840 px of canvas the path is 960 px and
            // one pass takes one second. The top is half the height but never above 80.
            EventHandler renderizar=(s,e)=>{ if(!movimento) return; double largura=Math.Max(1,area.ActualWidth+120); Canvas.SetLeft(objeto,(tempo.Elapsed.TotalSeconds*960)%largura-120); Canvas.SetTop(objeto,Math.Max(80,area.ActualHeight/2)); quadros++;
                // quadros and tempo are never reset, so the figure is the average render rate
                // since the window opened; it appears only after the first second.
                if(tempo.Elapsed.TotalSeconds>=1){ etiqueta.Text="Renderizações médias: "+(quadros/tempo.Elapsed.TotalSeconds).ToString("N0")+"/s · 960 px/s · Esc: sair"; }
            };
            // Each Space press moves one step through the six colours and wraps with the modulo:
            // the first press gives white, the sixth returns to black.
            tela.KeyDown+=(s,e)=>{ if(e.Key==System.Windows.Input.Key.Escape)tela.Close(); if(e.Key==System.Windows.Input.Key.Space)area.Background=cores[(++cor)%cores.Length];};
            // Double click removes the frame and maximizes; there is no handler to restore the
            // frame, and Esc closes the window.
            tela.MouseDoubleClick+=(s,e)=>{tela.WindowStyle=WindowStyle.None;tela.WindowState=WindowState.Maximized;};
            // Rendering is a static event, so the handler is attached on Loaded and detached on
            // Closed. Otherwise it would keep running, and keep the closed window referenced,
            // after the test ends.
            tela.Loaded+=(s,e)=>CompositionTarget.Rendering+=renderizar;
            tela.Closed+=(s,e)=>CompositionTarget.Rendering-=renderizar;
            tela.Show();
        }
        /// <summary>
        /// Sends up to 20 pings one after another and summarizes the replies. parar is a shared
        /// flag, set by the Stop button or by closing the window, and checked around each ping.
        /// </summary>
        internal static void AbrirRede(Window dona)
        {
            var janela=CriarJanela(dona,"Rede e perda de pacotes",840,620); var p=CriarConteudo(janela);
            p.Children.Add(Texto("Rede e perda de pacotes",26));
            p.Children.Add(Texto("Envia 20 pedidos ICMP ao destino escolhido. Falhas podem ser bloqueio de ICMP; não comprovam perda no jogo. O teste de velocidade abre o serviço da Cloudflare no navegador e pode consumir bastante banda.",14));
            // 253 caps the input at the longest DNS name length.
            TextBox destino=new TextBox{Text="1.1.1.1",Padding=new Thickness(10),MaxLength=253}; p.Children.Add(destino);
            TextBlock resultado=Texto("Nenhum teste executado.",18); p.Children.Add(resultado);
            Button cancelar=new Button{Content="Parar",IsEnabled=false,Margin=new Thickness(0,8,0,8)}; bool parar=false; cancelar.Click+=(s,e)=>parar=true;
            // Created with an empty action because Botao takes only a synchronous Action; the real
            // async handler is attached next.
            var iniciar=Botao("Testar ping e perda",()=>{});
            iniciar.Click+=async(s,e)=>
            {
                string host=destino.Text.Trim(); System.Net.IPAddress ip;
                // Input is accepted if it parses as an IP address or has valid host-name syntax.
                // Nothing is resolved here, so an unknown name shows up later only as failed
                // pings.
                if(!System.Net.IPAddress.TryParse(host,out ip) && Uri.CheckHostName(host)==UriHostNameType.Unknown) { resultado.Text="Informe um IP ou nome de servidor válido."; return; }
                // Disabling Start and the destination box stops a second run from overlapping this
                // one. parar is cleared so a Stop from the previous run does not end this run at
                // once.
                iniciar.IsEnabled=destino.IsEnabled=false; cancelar.IsEnabled=true; parar=false;
                var tempos=new List<long>(); int enviados=0,falhas=0;
                try
                {
                    using(Ping ping=new Ping())
                    {
                        // Each ping waits at most 1000 ms. A non-success status or a PingException
                        // counts as a lost reply, and only successful round-trip times are kept.
                        for(int i=0;i<20 && !parar;i++)
                        {
                            enviados++; PingReply r;
                            try { r=await ping.SendPingAsync(host,1000); if(r.Status==IPStatus.Success) tempos.Add(r.RoundtripTime); else falhas++; }
                            catch(PingException) { falhas++; }
                            resultado.Text=enviados+"/20 enviados · "+falhas+" sem resposta";
                            // Checking again after the await means a Stop pressed during a ping
                            // ends the loop before the 250 ms pause.
                            if(parar) break;
                            await System.Threading.Tasks.Task.Delay(250);
                        }
                    }
                    // Jitter is the mean absolute difference between consecutive successful times:
                    // replies of 10, 14 and 12 ms give (4 + 2) / 2 = 3 ms. With fewer than two
                    // replies it is 0.
                    double variacao = tempos.Count<2 ? 0 : Enumerable.Range(1,tempos.Count-1).Average(i=>Math.Abs(tempos[i]-tempos[i-1]));
                    // Loss is falhas over enviados, so 3 failures in 20 show 15.0%. Average, min
                    // and max appear only when at least one reply arrived, since they would throw
                    // on an empty list.
                    resultado.Text=(parar?"Interrompido":"Concluído") + " · "+enviados+" enviados · "+falhas+" sem resposta (" + (enviados==0 ? 0 : 100.0*falhas/enviados).ToString("N1")+"%)" +
                        (tempos.Count==0 ? "\nSem respostas ICMP." : "\nPing médio "+tempos.Average().ToString("N1")+" ms · min "+tempos.Min()+" / máx "+tempos.Max()+" ms · variação média "+variacao.ToString("N1")+" ms");
                }
                catch(Exception ex) { resultado.Text=ex.Message; }
                finally { iniciar.IsEnabled=destino.IsEnabled=true; cancelar.IsEnabled=false; }
            };
            p.Children.Add(iniciar); p.Children.Add(cancelar);
            p.Children.Add(Botao("Teste de velocidade · abrir Cloudflare", () => Abrir("https://speed.cloudflare.com/")));
            // Closing sets parar, so a running loop exits after its current ping instead of
            // continuing without a window.
            janela.Closed+=(s,e)=>parar=true; janela.Show();
        }
        /// <summary>
        /// Each press of the button opens another always-on-top overlay with its own MonitorSistema
        /// and one-second timer. Closing an overlay stops only its own timer.
        /// </summary>
        internal static void AbrirOverlay(Window dona)
        {
            var janela=CriarJanela(dona,"Overlay",680,440); var p=CriarConteudo(janela);
            p.Children.Add(Texto("Overlay de recursos",26)); p.Children.Add(Texto("Janela sobreposta com CPU e RAM reais. Pode não aparecer sobre jogos em tela cheia exclusiva. FPS e temperaturas não estão disponíveis nesta versão. Feche a janela para desligar.",14));
            p.Children.Add(Botao("Mostrar CPU e RAM",()=>{ var sobreposicao=CriarJanela(dona,"Hyper · recursos",300,130); sobreposicao.MinWidth=200; sobreposicao.MinHeight=110; sobreposicao.Topmost=true;sobreposicao.ResizeMode=ResizeMode.NoResize; var texto=Texto("Coletando…",20); texto.Margin=new Thickness(12); sobreposicao.Content=texto;
                // A null CPU or RAM value from Ler is shown as a dash instead of a number.
                var monitor=new MonitorSistema(); var timer=new System.Windows.Threading.DispatcherTimer{Interval=TimeSpan.FromSeconds(1)}; timer.Tick+=(s,e)=>{var l=monitor.Ler(); texto.Text="CPU "+(l.Cpu==null?"—":l.Cpu.Value.ToString("N0")+"%")+"   RAM "+(l.Ram==null?"—":l.Ram.Value.ToString("N0")+"%");}; sobreposicao.Closed+=(s,e)=>timer.Stop(); timer.Start(); sobreposicao.Show();}));
            janela.Show();
        }
        /// <summary>
        /// An informational window whose only actions open the capture settings page and the user's
        /// Videos folder through Abrir.
        /// </summary>
        internal static void AbrirClipes(Window dona)
        {
            var janela=CriarJanela(dona,"Clipes e gravação",750,480); var p=CriarConteudo(janela);
            p.Children.Add(Texto("Clipes e gravação",26)); p.Children.Add(Texto("Use a captura nativa do Windows: Win+Alt+R inicia ou encerra uma gravação; Win+Alt+G salva os últimos momentos quando a gravação em segundo plano está ativada. A disponibilidade depende do jogo e da Game Bar instalada. O Hyper não inicia gravações em segundo plano.",14));
            p.Children.Add(Botao("Configurar captura do Windows",()=>Abrir("ms-settings:gaming-gamedvr"))); p.Children.Add(Botao("Abrir pasta Vídeos",()=>Abrir(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos))));
            p.Children.Add(Texto("Para captura avançada e replay buffer, o OBS Studio está disponível no catálogo de aplicativos do Hyper.",14));
            janela.Show();
        }
        /// <summary>
        /// Compares two typed results as percentages of A; nothing is measured here.
        /// </summary>
        internal static void AbrirComparacao(Window dona)
        {
            var janela=CriarJanela(dona,"Comparar resultados de GPU",800,550); var p=CriarConteudo(janela);
            p.Children.Add(Texto("Comparar resultados de GPU",26)); p.Children.Add(Texto("Compare FPS ou pontuações do mesmo teste, com a mesma resolução e qualidade. Insira resultados medidos; não há uma tabela de desempenho presumido. Isso não executa um benchmark.",14));
            TextBox a=new TextBox{Text="",Padding=new Thickness(9)}; TextBox b=new TextBox{Text="",Padding=new Thickness(9)}; p.Children.Add(Texto("Resultado da placa A",14)); p.Children.Add(a); p.Children.Add(Texto("Resultado da placa B",14)); p.Children.Add(b);
            TextBlock resultado=Texto("",22); p.Children.Add(resultado);
            // Parsing uses the current culture, and both values must be finite and above zero,
            // which also rules out division by zero. With A = 120 and B = 90, B is 75.0% of A and
            // the difference reads -25.0%. The custom format adds an explicit sign and prints a
            // plain 0 when the values are equal.
            p.Children.Add(Botao("Comparar",()=>{ double va,vb; if(!double.TryParse(a.Text,out va)||!double.TryParse(b.Text,out vb) || double.IsNaN(va)||double.IsInfinity(va)||double.IsNaN(vb)||double.IsInfinity(vb)||va<=0||vb<=0){resultado.Text="Informe dois valores positivos e finitos.";return;} resultado.Text="A = 100% · B = "+(100*vb/va).ToString("N1")+"% de A\nDiferença de B em relação a A: "+(100*(vb/va-1)).ToString("+0.0;-0.0;0")+"%"; }));
            janela.Show();
        }
        /// <summary>
        /// configurarGpu comes from the caller; its button only invokes it and then closes this
        /// window.
        /// </summary>
        internal static void AbrirBiblioteca(Window dona, Action configurarGpu)
        {
            var janela=CriarJanela(dona,"Biblioteca de jogos",920,620); var p=CriarConteudo(janela);
            p.Children.Add(Texto("Biblioteca de jogos",26));
            p.Children.Add(Texto("Detecta jogos conhecidos nas bibliotecas Steam e jogos em execução. Você também pode adicionar um executável. A preparação por jogo permite escolher a GPU de alto desempenho no Windows; os arquivos do jogo são preservados.",14));
            var lista=new StackPanel();
            var estado=Texto("",14); p.Children.Add(estado);
            // Paths are compared ignoring case, so an executable found by the scan and also added
            // by hand appears once. The set lives only as long as this window.
            HashSet<string> caminhos=new HashSet<string>(StringComparer.OrdinalIgnoreCase); Action redesenhar=null;
            // On every change, rebuilds the whole list from the set in sorted order, one block per
            // executable with its name, full path and Play button, and updates the count line.
            redesenhar=() => { lista.Children.Clear(); foreach(var jogo in caminhos.OrderBy(c=>c)) {
                    var bloco=new StackPanel{Margin=new Thickness(0,6,0,10)}; bloco.Children.Add(Texto(System.IO.Path.GetFileNameWithoutExtension(jogo),19)); bloco.Children.Add(Texto(jogo,12));
                    bloco.Children.Add(Botao("Jogar",()=>{
                        // Before launching, the file is checked again and the user must confirm;
                        // the working directory is the executable's own folder.
                        if(!File.Exists(jogo)) { MessageBox.Show("Executável não encontrado.","Hyper"); return; }
                        if(MessageBox.Show(janela,"Abrir este jogo?\n\n"+jogo,"Hyper",MessageBoxButton.OKCancel)!=MessageBoxResult.OK) return;
                        // The returned Process is disposed at once, which releases only the handle
                        // and leaves the game running.
                        try { using(Process.Start(new ProcessStartInfo(jogo){WorkingDirectory=System.IO.Path.GetDirectoryName(jogo),UseShellExecute=true})) {} }
                        catch(Exception ex) { MessageBox.Show(ex.Message,"Hyper"); }
                    }));
                    lista.Children.Add(bloco);
                } estado.Text=caminhos.Count+" jogos encontrados nesta sessão."; };
            var procurar=Botao("Procurar jogos",()=>{});
            procurar.Click+=async(s,e)=>{
                procurar.IsEnabled=false; estado.Text="Procurando jogos conhecidos…";
                // The scan runs on a worker thread with a no-op progress callback. Results are
                // merged into the set after the await, back on the UI thread, so the set is only
                // changed there.
                try { foreach(var c in await System.Threading.Tasks.Task.Run(()=>JogosDetectados.Listar(_=>{}))) caminhos.Add(c); redesenhar(); }
                catch(Exception ex) { estado.Text=ex.Message; } finally { procurar.IsEnabled=true; }
            };
            p.Children.Add(procurar);
            p.Children.Add(Botao("Adicionar jogo (.exe)",()=>{ var dialogo=new Microsoft.Win32.OpenFileDialog{Filter="Executável de jogo|*.exe",CheckFileExists=true}; if(dialogo.ShowDialog(janela)==true) { caminhos.Add(dialogo.FileName); redesenhar(); }}));
            p.Children.Add(Botao("Configurar GPU por jogo",()=>{configurarGpu(); janela.Close();})); p.Children.Add(lista);
            // Raising Click right after Show starts a first scan automatically, the same as
            // pressing the button.
            janela.Show(); procurar.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }
        /// <summary>
        /// An informational window whose two buttons open Windows Security and the installed-apps
        /// settings page.
        /// </summary>
        internal static void AbrirSeguranca(Window dona)
        {
            var janela=CriarJanela(dona,"Segurança e IA",750,480); var p=CriarConteudo(janela);
            p.Children.Add(Texto("Segurança e IA",26)); p.Children.Add(Texto("Consulte a proteção do Windows e escolha os aplicativos instalados. As otimizações do Hyper preservam o antivírus e não adicionam exclusões automáticas.",14));
            p.Children.Add(Botao("Abrir Segurança do Windows",()=>Abrir("windowsdefender:"))); p.Children.Add(Botao("Gerenciar aplicativos, incluindo Copilot",()=>Abrir("ms-settings:appsfeatures")));
            p.Children.Add(Texto("A análise por IA local é opcional. Na ausência de um modelo disponível, o Hyper utiliza as regras de hardware integradas.",14));
            janela.Show();
        }
        /// <summary>
        /// Shell execution lets this one helper open settings URIs, protocol links, folders and web
        /// pages. Any Process object is disposed at once, and any start error is shown in a message
        /// box instead of being thrown.
        /// </summary>
        private static void Abrir(string destino){ try { using(Process.Start(new ProcessStartInfo(destino){UseShellExecute=true})) {} } catch(Exception e) { MessageBox.Show(e.Message,"Hyper"); } }
    }
}
