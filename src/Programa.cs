using System;
using System.Windows;

namespace SelviTec
{
    internal static class Programa
    {
        [STAThread]
        private static void Main()
        {
            // The licence dialog is a window of its own, so the application must not shut down
            // when it closes before the main window exists.
            var aplicativo = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            Idioma.Carregar();
            if (!Licenca.Abrir()) return;
            var painel = new Painel();
            aplicativo.MainWindow = painel.Janela;
            aplicativo.ShutdownMode = ShutdownMode.OnMainWindowClose;
            ConexaoLicenca.Iniciar();
            aplicativo.Run(painel.Janela);
        }
    }
}
