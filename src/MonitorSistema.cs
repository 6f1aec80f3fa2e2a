// STUB (issue 4): placeholder so the build lands; replaced by the real implementation.
using System;
using System.Windows.Media;

namespace SelviTec
{
    internal sealed class Leitura
    {
        internal double? Cpu, Ram, RamTotal, Disco, DiscoLivre, Download, Upload;
        internal string Unidade;
    }

    internal sealed class MonitorSistema
    {
        internal Leitura Ler() { throw new NotImplementedException(); }
        internal static Leitura LerRecursos() { throw new NotImplementedException(); }
        internal static Leitura MedirRecursos() { throw new NotImplementedException(); }
    }

    internal sealed class HardwarePc
    {
        internal int Cpus, Baterias, GpusExternas, GpusIntegradas;
        internal string[] Gpus;
        internal InfoSistema[] Placas;
        internal static HardwarePc Ler() { throw new NotImplementedException(); }
        internal static bool RecursosLimitados(int processadores, double? ramGiB) { throw new NotImplementedException(); }
    }

    internal sealed class AnalisePc
    {
        internal HardwarePc Hardware;
        internal string Origem, Motivo;
        internal ConfiguracaoEnergia Energia() { throw new NotImplementedException(); }
        internal static AnalisePc PorRegras(HardwarePc hardware) { throw new NotImplementedException(); }
    }

    internal static class AnaliseLocal
    {
        internal static AnalisePc Analisar(HardwarePc hardware, Action<string> log) { throw new NotImplementedException(); }
    }

    internal sealed class InfoSistema
    {
        internal InfoSistema(string titulo, string valor, string detalhe, long ordem = 0) { throw new NotImplementedException(); }
        public string Titulo { get; private set; }
        public string Valor { get; private set; }
        public string Detalhe { get; private set; }
        internal long Ordem { get; private set; }
        public ImageSource Icone { get; set; }
    }

    internal sealed class AplicativoAberto
    {
        public string Nome { get; private set; }
        public string Memoria { get; private set; }
        public bool Selecionado { get; set; }
        internal bool CandidatoParaReducaoAutomatica { get; private set; }
        internal static AplicativoAberto[] Listar() { throw new NotImplementedException(); }
        internal static string ReduzirMemoriaPropria() { throw new NotImplementedException(); }
        internal string ReduzirMemoria(bool automatico) { throw new NotImplementedException(); }
        internal bool SolicitarFechamento() { throw new NotImplementedException(); }
    }
}
