// STUB (issue 5): placeholder so the build lands; replaced by the real implementation.
using System;

namespace SelviTec
{
    internal interface IAjuste
    {
        bool Objetivo { get; }
        bool? Ler(out bool copia);
        bool Aplicar();
        bool Restaurar();
    }

    internal interface IAjusteConfiguravel
    {
        bool Configurar(bool ativar);
        bool Configurar(bool ativar, out bool? anterior);
    }

    internal abstract class Preferencia
    {
        internal abstract bool? Ler();
        internal abstract void Gravar(bool? valor);
    }

    internal sealed class Ajuste : IAjuste, IAjusteConfiguravel
    {
        internal Ajuste(string id, Preferencia preferencia, HistoricoRegistro historico, bool objetivo) { throw new NotImplementedException(); }
        public bool Objetivo { get { throw new NotImplementedException(); } }
        public bool? Ler(out bool copia) { throw new NotImplementedException(); }
        public bool Aplicar() { throw new NotImplementedException(); }
        public bool Restaurar() { throw new NotImplementedException(); }
        public bool Configurar(bool ativar) { throw new NotImplementedException(); }
        public bool Configurar(bool ativar, out bool? anterior) { throw new NotImplementedException(); }
    }

    internal sealed class PreferenciaRegistro : Preferencia
    {
        internal PreferenciaRegistro(string subchave, string valor) { }
        internal override bool? Ler() { throw new NotImplementedException(); }
        internal override void Gravar(bool? valor) { throw new NotImplementedException(); }
    }

    internal sealed class EfeitoVisual : Preferencia
    {
        internal EfeitoVisual(uint ler, uint gravar, bool valorNoUiParam) { }
        internal override bool? Ler() { throw new NotImplementedException(); }
        internal override void Gravar(bool? valor) { throw new NotImplementedException(); }
    }

    internal sealed class AnimacaoJanelas : Preferencia
    {
        internal override bool? Ler() { throw new NotImplementedException(); }
        internal override void Gravar(bool? valor) { throw new NotImplementedException(); }
    }

    internal sealed class HistoricoRegistro
    {
        internal HistoricoRegistro(string caminho) { }
    }

    internal sealed class BloqueioUsuario : IDisposable
    {
        internal BloqueioUsuario() { throw new NotImplementedException(); }
        public void Dispose() { }
    }
}
