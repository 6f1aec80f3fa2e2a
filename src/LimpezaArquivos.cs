// STUB (issue 8): placeholder so the build lands; replaced by the real implementation.
using System;
using System.Collections.Generic;

namespace SelviTec
{
    internal sealed class RegistroGpu
    {
        internal string[] Jogos() { throw new NotImplementedException(); }
    }

    internal sealed class OtimizadorGpu
    {
        internal OtimizadorGpu(RegistroGpu registro) { }
        internal void Aplicar(string caminho, bool altoDesempenho) { throw new NotImplementedException(); }
        internal bool Restaurar(string caminho) { throw new NotImplementedException(); }
    }

    internal static class JogosDetectados
    {
        internal static string[] Listar(Action<string> log) { throw new NotImplementedException(); }
    }

    internal sealed class ArquivoLimpeza
    {
        public string Nome { get; private set; }
        public long Comprimento { get; private set; }
        public bool Selecionado { get; set; }
        internal bool Recuperacao { get; private set; }
    }

    internal sealed class LimpezaArquivos
    {
        internal LimpezaArquivos(string[] pastas, string recuperacao) { }
        internal ArquivoLimpeza[] Analisar(Action<string> log) { throw new NotImplementedException(); }
        internal ArquivoLimpeza[] Recuperaveis() { throw new NotImplementedException(); }
        internal void Mover(ArquivoLimpeza item) { throw new NotImplementedException(); }
        internal void Restaurar(ArquivoLimpeza item) { throw new NotImplementedException(); }
        internal void Excluir(ArquivoLimpeza item) { throw new NotImplementedException(); }
    }
}
