using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace SelviTec
{
    /// <summary>
    /// An app with a visible main window in this session, as the Memória page lists it. The
    /// process is found again by its id and name, so an app that closed since the list was read
    /// is not mistaken for a new process that took the same id.
    /// </summary>
    internal sealed class AplicativoAberto
    {
        [DllImport("psapi.dll", SetLastError = true)] private static extern bool EmptyWorkingSet(IntPtr processo);
        [DllImport("user32.dll")] private static extern bool IsIconic(IntPtr janela);

        private static readonly string[] NavegadoresMensageiros =
        {
            "chrome", "msedge", "firefox", "opera", "brave", "vivaldi",
            "discord", "telegram", "whatsapp", "slack", "teams", "ms-teams", "skype", "signal"
        };

        private int id;
        private string processo;
        private long bytes;

        public string Nome { get; private set; }
        public string Memoria { get; private set; }
        public bool Selecionado { get; set; }
        internal bool CandidatoParaReducaoAutomatica { get; private set; }

        /// <summary>
        /// Processes that exit or deny access while being read are left out. Hyper itself is left
        /// out too; its memory has its own button.
        /// </summary>
        internal static AplicativoAberto[] Listar()
        {
            List<AplicativoAberto> itens = new List<AplicativoAberto>();
            int sessao, proprio;
            using (Process atual = Process.GetCurrentProcess()) { sessao = atual.SessionId; proprio = atual.Id; }
            foreach (Process p in Process.GetProcesses())
                using (p)
                {
                    try
                    {
                        if (p.SessionId != sessao || p.Id == proprio || p.MainWindowHandle == IntPtr.Zero) continue;
                        long memoria = p.WorkingSet64;
                        itens.Add(new AplicativoAberto
                        {
                            id = p.Id,
                            processo = p.ProcessName,
                            bytes = memoria,
                            Nome = string.IsNullOrWhiteSpace(p.MainWindowTitle) ? p.ProcessName : p.MainWindowTitle,
                            Memoria = Sistema.Memoria(memoria),
                            CandidatoParaReducaoAutomatica = IsIconic(p.MainWindowHandle) && NavegadoresMensageiros.Contains(p.ProcessName, StringComparer.OrdinalIgnoreCase)
                        });
                    }
                    catch (InvalidOperationException) { }
                    catch (Win32Exception) { }
                }
            return itens.OrderByDescending(item => item.bytes).ToArray();
        }

        /// <summary>
        /// In automatic mode it declines (null) when the app closed or its window is no longer
        /// minimized; a manual request for a closed app throws, and the caller logs the message.
        /// </summary>
        internal string ReduzirMemoria(bool automatico)
        {
            using (Process p = Abrir())
            {
                if (p == null)
                {
                    if (automatico) return null;
                    throw new InvalidOperationException("O aplicativo já foi fechado.");
                }
                if (automatico && !IsIconic(p.MainWindowHandle)) return null;
                return Nome + " · " + Reduzir(p);
            }
        }

        internal static string ReduzirMemoriaPropria()
        {
            // Collecting first returns the freed managed memory before the pages are trimmed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            using (Process p = Process.GetCurrentProcess()) return "Hyper · " + Reduzir(p);
        }

        /// <summary>
        /// CloseMainWindow posts the same close request as the window's X button, so the app can
        /// still ask to save; true means the request was delivered.
        /// </summary>
        internal bool SolicitarFechamento()
        {
            using (Process p = Abrir()) return p != null && p.CloseMainWindow();
        }

        private Process Abrir()
        {
            Process p;
            try { p = Process.GetProcessById(id); }
            catch (ArgumentException) { return null; }
            if (string.Equals(p.ProcessName, processo, StringComparison.OrdinalIgnoreCase)) return p;
            p.Dispose();
            return null;
        }

        /// <summary>
        /// Windows moves the trimmed pages out of the working set; the app reloads what it uses
        /// again, so the figure after is what it needs right now.
        /// </summary>
        private static string Reduzir(Process p)
        {
            long antes = p.WorkingSet64;
            if (!EmptyWorkingSet(p.Handle)) throw new Win32Exception();
            p.Refresh();
            return "Memória residente " + Sistema.Memoria(antes) + " → " + Sistema.Memoria(p.WorkingSet64);
        }
    }
}
