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
            // Consent is asked and saved before the Configurações page reads it.
            ConexaoLicenca.Iniciar();
            var painel = new Painel();
            aplicativo.MainWindow = painel.Janela;
            aplicativo.ShutdownMode = ShutdownMode.OnMainWindowClose;
            aplicativo.Run(painel.Janela);
        }
    }
}
