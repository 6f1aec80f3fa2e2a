using System;
using System.Diagnostics;
using System.IO;

namespace SelviTec
{
    internal interface IExecutorWindows
    {
        void Executar(string programa, string argumentos, Action<string> log);
    }

    /// <summary>
    /// Runs a tool from the system folder for the operations of the panel, such as powercfg, sfc,
    /// dism and ipconfig. Unlike ComandoManutencao.Executar there is no allow-list and no time
    /// limit, since a repair by DISM or SFC can take more than 30 minutes.
    /// </summary>
    internal sealed class ExecutorWindows : IExecutorWindows
    {
        public void Executar(string programa, string argumentos, Action<string> log)
        {
            log(programa + " " + argumentos);
            // The full system-directory path means the name never resolves through PATH or the
            // working directory.
            var inicio = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, programa), argumentos)
            { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = new Process { StartInfo = inicio })
            {
                // Lines are logged as they arrive, so a long check shows its progress. SFC writes
                // UTF-16, whose zero bytes are dropped here.
                DataReceivedEventHandler linha = (s, e) => { string texto = e.Data == null ? null : e.Data.Replace("\0", ""); if (!string.IsNullOrWhiteSpace(texto)) log(texto); };
                p.OutputDataReceived += linha;
                p.ErrorDataReceived += linha;
                p.Start();
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // Without a timeout, WaitForExit also waits until both pipes are read to the end.
                p.WaitForExit();
                log("Código de saída · " + p.ExitCode);
                if (p.ExitCode != 0) { throw new InvalidOperationException("O Windows retornou " + p.ExitCode + ". Confira o histórico."); }
            }
        }
    }
}
