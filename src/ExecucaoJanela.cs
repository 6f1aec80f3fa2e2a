using System;
using System.Windows;
using System.Windows.Controls;

namespace SelviTec
{
    // Janela modal de progresso do PC Fast; todas as chamadas chegam pela thread da interface.
    internal sealed class ExecucaoJanela
    {
        private readonly ProgressBar barra = new ProgressBar { Minimum = 0, Maximum = 100, Height = 14, Margin = new Thickness(0, 8, 0, 8) };
        private readonly TextBlock etapa = FerramentasJanela.Texto("Preparando a execução…", 16);
        private readonly TextBox historico = new TextBox { IsReadOnly = true, Height = 170, TextWrapping = TextWrapping.Wrap, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private readonly Button parar;
        /// <summary>
        /// Written by the Parar button on the UI thread and read by the steps on a pool thread, so
        /// it is volatile.
        /// </summary>
        private volatile bool pararSolicitado;

        internal Window Janela { get; private set; }

        internal bool Parar { get { return pararSolicitado; } }

        internal ExecucaoJanela(Window dona)
        {
            Janela = FerramentasJanela.CriarJanela(dona, "PC Fast · Otimização para jogos", 720, 560);
            var painel = new StackPanel { Margin = new Thickness(24) };
            Janela.Content = new ScrollViewer { Content = painel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            painel.Children.Add(FerramentasJanela.Texto("PC Fast · Otimização para jogos", 26));
            painel.Children.Add(FerramentasJanela.Texto("Ajusta energia, GPU por jogo, entrada e preferências do Windows. A captura de jogos e a aceleração do ponteiro podem ser desativadas.", 14));
            painel.Children.Add(etapa);
            painel.Children.Add(barra);
            painel.Children.Add(historico);
            painel.Children.Add(FerramentasJanela.Texto("Parar interrompe as próximas etapas. Os ajustes já aplicados ficam disponíveis para restauração.", 12));
            var botoes = new WrapPanel();
            // The request is only recorded here; the step loop reads it before the next step.
            parar = FerramentasJanela.Botao(Idioma.Texto("Parar"), () => { pararSolicitado = true; parar.IsEnabled = false; });
            botoes.Children.Add(parar);
            // The history lives in the main window's PainelExecucao expander.
            botoes.Children.Add(FerramentasJanela.Botao(Idioma.Texto("Ver histórico da execução"), () =>
            {
                var expansor = dona.FindName("PainelExecucao") as Expander;
                if (expansor != null) expansor.IsExpanded = true;
            }));
            botoes.Children.Add(FerramentasJanela.Botao(Idioma.Texto("Fechar"), () => Janela.Close()));
            painel.Children.Add(botoes);
        }

        internal void Atualizar(double progresso, string texto)
        {
            barra.Value = progresso;
            etapa.Text = Idioma.Texto(texto);
        }

        internal void Registrar(string texto)
        {
            historico.AppendText(Idioma.Texto(texto) + Environment.NewLine);
            historico.ScrollToEnd();
        }

        /// <summary>
        /// Shows the final state and leaves the window open until the user closes it.
        /// </summary>
        internal void Concluir(string texto)
        {
            etapa.Text = Idioma.Texto(texto);
            parar.IsEnabled = false;
        }
    }
}
