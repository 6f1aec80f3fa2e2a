using System;
using System.Security.Principal;
using System.Threading;

namespace SelviTec
{
    /// <summary>
    /// Serializes the read-check-write of settings between the program's threads and instances of
    /// the same user (a named mutex with the user's SID, in every session). A mutex is re-entrant
    /// on its owning thread, so nested scopes on one thread pass at once; each Dispose releases one
    /// level on the thread that took it.
    /// </summary>
    internal sealed class BloqueioUsuario : IDisposable
    {
        // A pool thread may hold the lock while it waits for the UI thread (NaInterface), so the
        // UI thread must give up after a bounded wait instead of blocking forever.
        private const int Espera = 3000;
        private readonly Mutex mutex;

        internal BloqueioUsuario()
        {
            string usuario;
            using (var identidade = WindowsIdentity.GetCurrent()) usuario = identidade.User.Value;
            mutex = new Mutex(false, "Global\\SelviTec.Hyper.Configuracoes." + usuario);
            try
            {
                if (mutex.WaitOne(Espera)) return;
            }
            // An owner that ended without releasing still hands the mutex to this thread.
            catch (AbandonedMutexException) { return; }
            mutex.Dispose();
            throw new InvalidOperationException("Outra operação está alterando as configurações. Tente novamente em instantes.");
        }

        public void Dispose()
        {
            mutex.ReleaseMutex();
            mutex.Dispose();
        }
    }
}
