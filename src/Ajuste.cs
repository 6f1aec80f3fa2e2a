using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SelviTec
{
    internal interface IAjuste
    {
        bool Objetivo { get; }
        /// <summary>
        /// Null is the Windows default (nothing set). copia tells whether a restore copy exists.
        /// </summary>
        bool? Ler(out bool copia);
        /// <summary>
        /// True when the setting changed, false when it already matched.
        /// </summary>
        bool Aplicar();
        /// <summary>
        /// True when the copy was written back, false when there is no copy.
        /// </summary>
        bool Restaurar();
    }

    internal interface IAjusteConfiguravel
    {
        bool Configurar(bool ativar);
        bool Configurar(bool ativar, out bool? anterior);
    }

    /// <summary>
    /// One on/off preference of Windows. Null means the Windows default: reading finds nothing set,
    /// and writing null removes what was set.
    /// </summary>
    internal abstract class Preferencia
    {
        internal abstract bool? Ler();
        internal abstract void Gravar(bool? valor);
    }

    /// <summary>
    /// A catalog tweak: its preference, the target state and the shared history, where the state
    /// found before the first change is kept under the id until it is restored.
    /// </summary>
    internal sealed class Ajuste : IAjuste, IAjusteConfiguravel
    {
        private readonly string id;
        private readonly Preferencia preferencia;
        private readonly HistoricoRegistro historico;

        internal Ajuste(string id, Preferencia preferencia, HistoricoRegistro historico, bool objetivo)
        {
            this.id = id;
            this.preferencia = preferencia;
            this.historico = historico;
            Objetivo = objetivo;
        }

        public bool Objetivo { get; private set; }

        public bool? Ler(out bool copia)
        {
            bool? anterior;
            copia = historico.Ler(id, out anterior);
            return preferencia.Ler();
        }

        public bool Aplicar()
        {
            return Configurar(Objetivo);
        }

        public bool Configurar(bool ativar)
        {
            bool? anterior;
            return Configurar(ativar, out anterior);
        }

        public bool Configurar(bool ativar, out bool? anterior)
        {
            anterior = preferencia.Ler();
            // The Windows default never matches, so the value is then written explicitly.
            if (anterior == ativar) return false;
            // Only the first change saves a copy, so restoring returns to the state found before
            // the program touched the setting. The copy is saved before the write.
            bool? copia;
            if (!historico.Ler(id, out copia)) historico.Salvar(id, anterior);
            preferencia.Gravar(ativar);
            if (preferencia.Ler() != ativar) throw new InvalidOperationException("O Windows não manteve a alteração. A preferência anterior pode ser restaurada.");
            return true;
        }

        public bool Restaurar()
        {
            bool? copia;
            if (!historico.Ler(id, out copia)) return false;
            preferencia.Gravar(copia);
            // The copy is removed only after Windows confirms the value; otherwise it stays for
            // another attempt.
            if (preferencia.Ler() != copia) throw new InvalidOperationException("O Windows não confirmou a restauração. A cópia foi mantida.");
            historico.Remover(id);
            return true;
        }
    }

    /// <summary>
    /// A DWORD under HKCU: absent is the Windows default, 0 is off and any other number on. A value
    /// of another kind is reported, so it is never overwritten.
    /// </summary>
    internal sealed class PreferenciaRegistro : Preferencia
    {
        private readonly string subchave, nome;

        internal PreferenciaRegistro(string subchave, string nome)
        {
            this.subchave = subchave;
            this.nome = nome;
        }

        internal override bool? Ler()
        {
            using (var chave = Registry.CurrentUser.OpenSubKey(subchave))
            {
                var atual = chave == null ? null : chave.GetValue(nome);
                if (atual == null) return null;
                if (!(atual is int)) throw new InvalidOperationException(nome + " tem um formato inesperado no registro e foi preservado.");
                return (int)atual != 0;
            }
        }

        internal override void Gravar(bool? valor)
        {
            if (valor == null)
            {
                using (var chave = Registry.CurrentUser.OpenSubKey(subchave, true))
                    if (chave != null) chave.DeleteValue(nome, false);
                return;
            }
            using (var chave = Registry.CurrentUser.CreateSubKey(subchave))
                chave.SetValue(nome, valor.Value ? 1 : 0, RegistryValueKind.DWord);
        }
    }

    /// <summary>
    /// A SystemParametersInfo BOOL pair. Windows always has a value, so Ler never returns null.
    /// The set action takes the value itself in pvParam, or in uiParam when valorNoUiParam is set
    /// (SPI_SETDRAGFULLWINDOWS).
    /// </summary>
    internal sealed class EfeitoVisual : Preferencia
    {
        // SPIF_UPDATEINIFILE | SPIF_SENDCHANGE: saved to the user profile and broadcast.
        internal const uint Salvar = 0x01 | 0x02;
        [DllImport("user32.dll", SetLastError = true)] private static extern bool SystemParametersInfo(uint acao, uint uiParam, ref int pvParam, uint opcoes);
        [DllImport("user32.dll", SetLastError = true)] private static extern bool SystemParametersInfo(uint acao, uint uiParam, IntPtr pvParam, uint opcoes);
        private readonly uint ler, gravar;
        private readonly bool valorNoUiParam;

        internal EfeitoVisual(uint ler, uint gravar, bool valorNoUiParam)
        {
            this.ler = ler;
            this.gravar = gravar;
            this.valorNoUiParam = valorNoUiParam;
        }

        internal override bool? Ler()
        {
            int atual = 0;
            Conferir(SystemParametersInfo(ler, 0, ref atual, 0));
            return atual != 0;
        }

        internal override void Gravar(bool? valor)
        {
            uint novo = valor.Value ? 1u : 0u;
            Conferir(SystemParametersInfo(gravar, valorNoUiParam ? novo : 0, valorNoUiParam ? IntPtr.Zero : (IntPtr)novo, Salvar));
        }

        internal static void Conferir(bool aceito)
        {
            if (!aceito) throw new InvalidOperationException("O Windows recusou a preferência (erro " + Marshal.GetLastWin32Error() + ").");
        }
    }

    /// <summary>
    /// The minimize and restore animation: SPI_GETANIMATION/SPI_SETANIMATION with ANIMATIONINFO.
    /// </summary>
    internal sealed class AnimacaoJanelas : Preferencia
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct InfoAnimacao { internal uint Tamanho; internal int Minimizar; }
        [DllImport("user32.dll", SetLastError = true)] private static extern bool SystemParametersInfo(uint acao, uint uiParam, ref InfoAnimacao pvParam, uint opcoes);

        internal override bool? Ler()
        {
            var info = new InfoAnimacao { Tamanho = 8 };
            EfeitoVisual.Conferir(SystemParametersInfo(0x0048, 8, ref info, 0));
            return info.Minimizar != 0;
        }

        internal override void Gravar(bool? valor)
        {
            var info = new InfoAnimacao { Tamanho = 8, Minimizar = valor.Value ? 1 : 0 };
            EfeitoVisual.Conferir(SystemParametersInfo(0x0049, 8, ref info, EfeitoVisual.Salvar));
        }
    }

    /// <summary>
    /// Restore copies under HKCU, one string value per tweak id: "1" on, "0" off and "padrao" for
    /// the Windows default. Any other content is reported and left in place.
    /// </summary>
    internal sealed class HistoricoRegistro
    {
        private const string Padrao = "padrao";
        private readonly string caminho;

        internal HistoricoRegistro(string caminho)
        {
            this.caminho = caminho;
        }

        /// <summary>
        /// Returns whether a copy exists; valor is the saved state.
        /// </summary>
        internal bool Ler(string id, out bool? valor)
        {
            using (var chave = Registry.CurrentUser.OpenSubKey(caminho))
            {
                var texto = chave == null ? null : chave.GetValue(id);
                valor = "1".Equals(texto) ? true : "0".Equals(texto) ? false : (bool?)null;
                if (texto == null) return false;
                if (valor == null && !Padrao.Equals(texto)) throw new InvalidOperationException("A cópia de " + id + " tem um formato inválido e foi preservada.");
                return true;
            }
        }

        internal void Salvar(string id, bool? valor)
        {
            // Flushed so the copy is on disk before the preference changes.
            using (var chave = Registry.CurrentUser.CreateSubKey(caminho))
            {
                chave.SetValue(id, valor == null ? Padrao : valor.Value ? "1" : "0", RegistryValueKind.String);
                chave.Flush();
            }
        }

        internal void Remover(string id)
        {
            using (var chave = Registry.CurrentUser.OpenSubKey(caminho, true))
            {
                if (chave == null) return;
                chave.DeleteValue(id, false);
                chave.Flush();
            }
        }
    }
}
