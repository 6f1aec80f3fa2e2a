/*
 * Runs a fixed set of Windows repair actions: allowlisted console tools from the system folder,
 * restarts of three named services, a restart of the current session's shell, and a rename-based
 * reset of update caches. Each routine reports through the caller's log delegate and signals most
 * refusals, timeouts and failures as exceptions. Executar calls Permitido before starting
 * anything. Both service routines try to start the services they stopped again when a later step
 * fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace SelviTec
{
    internal static class ComandoManutencao
    {
        /// <summary>
        /// Pairs are matched with exact ordinal, case-sensitive comparison. For example,
        /// ("ipconfig.exe", "/renew") passes, but "IPCONFIG.EXE" or a trailing space returns false.
        /// </summary>
        internal static bool Permitido(string programa, string argumentos)
        {
            return (programa == "ipconfig.exe" && argumentos == "/renew") ||
                   (programa == "netsh.exe" && (argumentos == "winsock reset" ||
                                                argumentos == "int ip reset")) ||
                   (programa == "ie4uinit.exe" && argumentos == "-show") ||
                   (programa == "pnputil.exe" && argumentos == "/scan-devices");
        }

        internal static void Executar(string programa, string argumentos, Action<string> log)
        {
            if (!Permitido(programa, argumentos)) { throw new InvalidOperationException("Comando não autorizado nesta ferramenta."); }
            log(programa + " " + argumentos);
            // Joining the name with Environment.SystemDirectory runs the copy in the system
            // folder, not one found by search path.
            using (Process p = Process.Start(new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, programa), argumentos)
            { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Both pipes are drained before waiting, so a child that fills one buffer cannot
                // stall until the timeout.
                Task<string> leituraSaida = p.StandardOutput.ReadToEndAsync();
                Task<string> leituraErro = p.StandardError.ReadToEndAsync();
                // On the 60000 ms timeout the child keeps running, because disposing the Process
                // object does not end it.
                if (!p.WaitForExit(60000)) { throw new InvalidOperationException("A ferramenta continua no Windows. Aguarde antes de repetir."); }
                log(leituraSaida.GetAwaiter().GetResult());
                log(leituraErro.GetAwaiter().GetResult());
                log("Código de saída · " + p.ExitCode);
                // Output and exit code are logged first, so a failing exit code still leaves its
                // text in the history.
                if (p.ExitCode != 0) { throw new InvalidOperationException("O Windows retornou " + p.ExitCode + ". Confira o histórico."); }
            }
        }

        internal static void ReiniciarServico(string nome, Action<string> log)
        {
            if (!new[] { "Spooler", "Audiosrv", "bthserv" }.Contains(nome)) { throw new InvalidOperationException("Serviço não permitido."); }
            using (ServiceController s = new ServiceController(nome))
            {
                // This is set only after the stop finished within the timeout, so the catch
                // restarts only a service this call stopped.
                bool paradoPorNos = false;
                try
                {
                    if (s.Status != ServiceControllerStatus.Stopped)
                    { s.Stop(); s.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(20)); paradoPorNos = true; }
                    s.Start(); s.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(20));
                    log(nome + " · em execução.");
                }
                catch
                {
                    // The recovery start is not awaited, and its errors are only logged; the
                    // original exception is always rethrown.
                    if (paradoPorNos)
                    {
                        try
                        {
                            s.Refresh();
                            if (s.Status == ServiceControllerStatus.Stopped) { s.Start(); }
                        }
                        catch (Exception) { log(nome + " · confira o estado em Serviços."); }
                    }
                    throw;
                }
            }
        }

        internal static void ReiniciarExplorer(Action<string> log)
        {
            string shell = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
            int sessaoAtual;
            // Shells in other sessions, such as those of other signed-in users, are skipped.
            using (Process atual = Process.GetCurrentProcess()) { sessaoAtual = atual.SessionId; }
            foreach (Process p in Process.GetProcessesByName("explorer"))
            {
                using (p)
                {
                    try
                    {
                        // MainModule can throw Win32Exception when access is denied; the error is
                        // logged and the loop continues.
                        if (p.SessionId == sessaoAtual && string.Equals(p.MainModule.FileName, shell, StringComparison.OrdinalIgnoreCase))
                        {
                            p.Kill();
                            p.WaitForExit(5000);
                        }
                    }
                    catch (System.ComponentModel.Win32Exception ex) { log(ex.Message); }
                }
            }
            // The shell is launched whether or not any instance was killed; the log confirms only
            // that the launch was requested.
            using (Process.Start(new ProcessStartInfo(shell) { UseShellExecute = true })) { }
            log("Solicitação de abertura do Explorer enviada.");
        }

        internal static void RedefinirUpdate(Action<string> log)
        {
            var paradosPorNos = new System.Collections.Generic.Dictionary<string, bool>();
            try
            {
                foreach (string nome in new[] { "bits", "wuauserv", "cryptsvc" })
                    using (ServiceController s = new ServiceController(nome))
                    {
                        // The state is recorded before stopping, so if a later stop fails the
                        // finally still restarts earlier services. Only Running gives true, so a
                        // Paused service is stopped but not restarted.
                        paradosPorNos[nome] = s.Status == ServiceControllerStatus.Running;
                        if (s.Status != ServiceControllerStatus.Stopped)
                        { s.Stop(); s.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(25)); }
                    }
                foreach (string caminho in new[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SoftwareDistribution"), Path.Combine(Environment.SystemDirectory, "catroot2") })
                    if (Directory.Exists(caminho))
                    {
                        // A junction or symbolic link stops the routine before anything is moved.
                        // Services are still restarted, and a folder already renamed stays
                        // renamed.
                        if ((File.GetAttributes(caminho) & FileAttributes.ReparsePoint) != 0) { throw new InvalidOperationException("Cache redirecionado: revisão manual necessária."); }
                        // The new name is the original path plus a fixed suffix, a local
                        // yyyyMMdd-HHmmss timestamp and six hex digits of a new GUID, so runs in
                        // the same second do not collide. The folder is renamed, never deleted.
                        string copia = caminho + ".Hyper-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6);
                        Directory.Move(caminho, copia);
                        log("Cache preservado em " + copia);
                    }
            }
            finally
            {
                foreach (var item in paradosPorNos.Where(e => e.Value).Reverse())
                    using (ServiceController s = new ServiceController(item.Key))
                    {
                        // Each failure is logged and the next service is still tried, so the
                        // exception that entered the finally is not replaced.
                        try
                        {
                            s.Refresh();
                            if (s.Status == ServiceControllerStatus.Stopped)
                            {
                                s.Start();
                                s.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(25));
                            }
                        }
                        catch (Exception ex) { log("Reinicie o PC para revisar " + item.Key + " · " + ex.Message); }
                    }
            }
            log("Rotina encerrada. Confira o Windows Update; os caches antigos foram mantidos para revisão.");
        }

    }
}
