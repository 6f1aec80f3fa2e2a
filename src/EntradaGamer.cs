// STUB (issue 6): placeholder so the build lands; replaced by the real implementation.
using System;

namespace SelviTec
{
    internal interface IEntradaWindows
    {
        uint[] Ler();
        void Gravar(uint[] valores);
    }

    internal interface IRegistroEntrada
    {
        CopiaEntrada Ler();
        void Salvar(CopiaEntrada copia);
        void Limpar();
    }

    internal sealed class EntradaWindows : IEntradaWindows
    {
        public uint[] Ler() { throw new NotImplementedException(); }
        public void Gravar(uint[] valores) { throw new NotImplementedException(); }
    }

    internal sealed class EntradaGamer
    {
        internal EntradaGamer(IEntradaWindows windows, IRegistroEntrada registro) { }
        internal static void Validar(uint[] valores) { throw new NotImplementedException(); }
        internal static uint[] ParaJogos(uint[] atuais, bool preservarFiltro) { throw new NotImplementedException(); }
        internal void Aplicar(uint[] valores, Action<string> log) { throw new NotImplementedException(); }
        internal bool Restaurar(Action<string> log) { throw new NotImplementedException(); }
    }
}
