using System;
using System.Linq;

namespace SelviTec
{
    internal interface IRegistroEntrada
    {
        CopiaEntrada Ler();
        void Salvar(CopiaEntrada copia);
        void Limpar();
    }

    /// <summary>
    /// Writes the mouse and keyboard preferences with a crash-safe copy: the copy is saved before
    /// Windows is touched, so Restaurar can bring back the values Hyper found before its first
    /// change even after a failed or interrupted write.
    /// </summary>
    internal sealed class EntradaGamer
    {
        private readonly IEntradaWindows windows;
        private readonly IRegistroEntrada registro;

        internal EntradaGamer(IEntradaWindows windows, IRegistroEntrada registro)
        {
            this.windows = windows;
            this.registro = registro;
        }

        /// <summary>
        /// Ranges are checked only where Windows defines them: acceleration 0-2 (the levels of
        /// mouse_event), pointer speed 1-20, keyboard delay 0-3, repeat speed 0-31 and the four
        /// FILTERKEYS times up to 20000 ms. The thresholds [0], [1] and the flags [6] have no
        /// Windows range and take any value.
        /// </summary>
        internal static void Validar(uint[] valores)
        {
            if (valores.Length != 11) throw new InvalidOperationException("As preferências de mouse e teclado devem ter 11 valores.");
            if (valores[2] > 2 || valores[3] < 1 || valores[3] > 20 || valores[4] > 3 || valores[5] > 31 || valores.Skip(7).Any(valor => valor > 20000))
                throw new InvalidOperationException("Uma preferência de mouse e teclado está fora dos limites do Windows.");
        }

        /// <summary>
        /// Pointer acceleration off, the shortest keyboard delay and the fastest repeat. Filter Keys
        /// is turned off unless preservarFiltro asks to keep it as an accessibility feature.
        /// </summary>
        internal static uint[] ParaJogos(uint[] atuais, bool preservarFiltro)
        {
            var valores = (uint[])atuais.Clone();
            valores[2] = 0;
            valores[4] = 0;
            valores[5] = 31;
            if (!preservarFiltro) valores[6] &= ~1u;
            return valores;
        }

        /// <summary>
        /// The copy is saved as pending before the write and saved again, no longer pending, once
        /// Windows reads back what was written. A copy already present keeps its Original.
        /// </summary>
        internal void Aplicar(uint[] valores, Action<string> log)
        {
            var antes = windows.Ler();
            Validar(valores);
            Validar(antes);
            var existente = registro.Ler();
            var copia = existente == null ? new CopiaEntrada { Original = antes } : existente.Copiar();
            copia.Esperado = (uint[])valores.Clone();
            copia.Antes = antes;
            copia.Pendente = true;
            registro.Salvar(copia);
            log("Cópia de mouse e teclado salva para restauração.");
            Gravar(valores);
            copia.Pendente = false;
            registro.Salvar(copia);
            log("Mouse e teclado aplicados e confirmados pelo Windows.");
        }

        /// <summary>
        /// Returns false when there is no copy. The copy is cleared only after Windows confirms
        /// the original values, so a failed restore can be tried again.
        /// </summary>
        internal bool Restaurar(Action<string> log)
        {
            var copia = registro.Ler();
            if (copia == null) { log("Nenhuma cópia de mouse e teclado para restaurar."); return false; }
            Gravar(copia.Original);
            registro.Limpar();
            log("Mouse e teclado restaurados para os valores anteriores ao Hyper.");
            return true;
        }

        private void Gravar(uint[] valores)
        {
            windows.Gravar(valores);
            if (!windows.Ler().SequenceEqual(valores)) throw new InvalidOperationException("O Windows não manteve as preferências de mouse e teclado. A cópia anterior foi preservada para restauração.");
        }
    }
}
