using System;
using System.Linq;
using System.Management;

namespace SelviTec
{
    /// <summary>
    /// The hardware PC Fast decides on: processors and batteries counted through WMI, and the
    /// graphics adapters as Sistema.Gpus reads them.
    /// </summary>
    internal sealed class HardwarePc
    {
        internal int Cpus, Baterias, GpusExternas, GpusIntegradas;
        internal string[] Gpus;
        internal InfoSistema[] Placas;

        /// <summary>
        /// NVIDIA and AMD adapters count as dedicated and Intel ones as integrated; any other
        /// adapter (the basic display driver, a virtual one) counts as neither.
        /// </summary>
        internal static HardwarePc Ler()
        {
            InfoSistema[] placas = Sistema.Gpus();
            return new HardwarePc
            {
                Cpus = Contar("SELECT DeviceID FROM Win32_Processor"),
                Baterias = Contar("SELECT DeviceID FROM Win32_Battery"),
                Placas = placas,
                Gpus = placas.Select(placa => placa.Titulo).ToArray(),
                GpusExternas = placas.Count(placa => placa.Valor == "NVIDIA" || placa.Valor == "AMD"),
                GpusIntegradas = placas.Count(placa => placa.Valor.StartsWith("Intel", StringComparison.OrdinalIgnoreCase))
            };
        }

        private static int Contar(string consulta)
        {
            using (ManagementObjectSearcher busca = new ManagementObjectSearcher(consulta))
            using (ManagementObjectCollection objetos = busca.Get())
                return objetos.Count;
        }

        /// <summary>
        /// Limited means at most 2 logical processors, or under 6 GiB of usable RAM (a 4 GiB PC
        /// reports about 3.8, an 8 GiB one about 7.8). Unknown RAM is judged by the processors
        /// alone.
        /// </summary>
        internal static bool RecursosLimitados(int processadores, double? ramGiB)
        {
            return processadores <= 2 || ramGiB < 6;
        }
    }

    /// <summary>
    /// What PC Fast applies for the hardware read, and where that decision came from.
    /// </summary>
    internal sealed class AnalisePc
    {
        internal HardwarePc Hardware;
        internal string Origem, Motivo;

        /// <summary>
        /// The gaming values. With a battery the CPU on battery is capped at 80 %, which keeps
        /// the turbo off and the charge lasting longer; on AC nothing changes.
        /// </summary>
        internal ConfiguracaoEnergia Energia()
        {
            ConfiguracaoEnergia energia = ConfiguracaoEnergia.ParaJogos();
            if (Hardware.Baterias > 0) energia.MaxDC = 80;
            return energia;
        }

        internal static AnalisePc PorRegras(HardwarePc hardware)
        {
            return new AnalisePc
            {
                Hardware = hardware,
                Origem = "Regras de hardware integradas",
                Motivo = hardware.Baterias > 0
                    ? "Bateria detectada: CPU máxima na tomada e limitada a 80% na bateria."
                    : "Sem bateria: CPU máxima na tomada."
            };
        }
    }

    /// <summary>
    /// No local model ships with the program, so the analysis always uses the built-in rules.
    /// </summary>
    internal static class AnaliseLocal
    {
        internal static AnalisePc Analisar(HardwarePc hardware, Action<string> log)
        {
            log("Na ausência de um modelo disponível, o Hyper utiliza as regras de hardware integradas.");
            return AnalisePc.PorRegras(hardware);
        }
    }
}
