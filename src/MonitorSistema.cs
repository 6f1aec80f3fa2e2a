using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;

namespace SelviTec
{
    /// <summary>
    /// One snapshot of the monitor. Cpu, Ram and Disco are percentages, RamTotal and DiscoLivre
    /// GiB, Download and Upload bytes per second, and Unidade is the system drive. Null means
    /// unknown, so a new Leitura is all unknown.
    /// </summary>
    internal sealed class Leitura
    {
        internal double? Cpu, Ram, RamTotal, Disco, DiscoLivre, Download, Upload;
        internal string Unidade;
    }

    /// <summary>
    /// Ler keeps the previous CPU times and network counters of this instance, so CPU and the
    /// network rates cover the time since the previous call; the first call leaves them null.
    /// </summary>
    internal sealed class MonitorSistema
    {
        [DllImport("kernel32.dll", SetLastError = true)] private static extern bool GetSystemTimes(out long ocioso, out long nucleo, out long usuario);
        [DllImport("kernel32.dll", SetLastError = true)] private static extern bool GlobalMemoryStatusEx([In, Out] EstadoMemoria estado);

        [StructLayout(LayoutKind.Sequential)]
        private sealed class EstadoMemoria
        {
            internal uint Tamanho = (uint)Marshal.SizeOf(typeof(EstadoMemoria));
            internal uint Carga;
            internal ulong Total, Disponivel, PaginacaoTotal, PaginacaoDisponivel, VirtualTotal, VirtualDisponivel, VirtualEstendida;
        }

        private const double GiB = 1073741824.0;
        private long ocioso, ocupado;
        private long recebidos = -1, enviados;
        private readonly Stopwatch relogio = new Stopwatch();

        internal Leitura Ler()
        {
            Leitura leitura = LerRecursos();
            leitura.Cpu = Cpu();
            long recebidosAgora = 0, enviadosAgora = 0;
            foreach (NetworkInterface rede in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (rede.OperationalStatus != OperationalStatus.Up || rede.NetworkInterfaceType == NetworkInterfaceType.Loopback || rede.NetworkInterfaceType == NetworkInterfaceType.Tunnel) continue;
                IPInterfaceStatistics estatisticas = rede.GetIPStatistics();
                recebidosAgora += estatisticas.BytesReceived;
                enviadosAgora += estatisticas.BytesSent;
            }
            double segundos = relogio.Elapsed.TotalSeconds;
            // A counter that went down (an adapter left) gives no rate for this call.
            if (recebidos >= 0 && segundos > 0 && recebidosAgora >= recebidos && enviadosAgora >= enviados)
            {
                leitura.Download = (recebidosAgora - recebidos) / segundos;
                leitura.Upload = (enviadosAgora - enviados) / segundos;
            }
            recebidos = recebidosAgora;
            enviados = enviadosAgora;
            relogio.Restart();
            return leitura;
        }

        /// <summary>
        /// Busy time is kernel plus user time less idle time (kernel time includes idle), as a
        /// share of the time since the previous sample.
        /// </summary>
        private double? Cpu()
        {
            long ociosoAgora, nucleo, usuario;
            if (!GetSystemTimes(out ociosoAgora, out nucleo, out usuario)) return null;
            long ocupadoAgora = nucleo + usuario - ociosoAgora;
            double? cpu = null;
            long total = (ocupadoAgora - ocupado) + (ociosoAgora - ocioso);
            if ((ocupado != 0 || ocioso != 0) && total > 0)
                cpu = Math.Max(0, Math.Min(100, 100.0 * (ocupadoAgora - ocupado) / total));
            ocioso = ociosoAgora;
            ocupado = ocupadoAgora;
            return cpu;
        }

        /// <summary>
        /// RAM in use and the system drive; CPU and network stay null.
        /// </summary>
        internal static Leitura LerRecursos()
        {
            Leitura leitura = new Leitura();
            EstadoMemoria memoria = new EstadoMemoria();
            if (GlobalMemoryStatusEx(memoria) && memoria.Total > 0)
            {
                leitura.RamTotal = memoria.Total / GiB;
                leitura.Ram = 100.0 * (memoria.Total - memoria.Disponivel) / memoria.Total;
            }
            DriveInfo unidade = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
            leitura.Unidade = unidade.Name;
            if (unidade.IsReady && unidade.TotalSize > 0)
            {
                leitura.DiscoLivre = unidade.TotalFreeSpace / GiB;
                leitura.Disco = 100.0 * (unidade.TotalSize - unidade.TotalFreeSpace) / unidade.TotalSize;
            }
            return leitura;
        }

        /// <summary>
        /// CPU over 3 s from two samples, RAM as the mean of six readings taken every 0.5 s, and
        /// the system drive at the end. Network rates stay null.
        /// </summary>
        internal static Leitura MedirRecursos()
        {
            MonitorSistema monitor = new MonitorSistema();
            monitor.Cpu();
            double[] ram = new double[6];
            Leitura leitura = null;
            for (int i = 0; i < ram.Length; i++)
            {
                Thread.Sleep(500);
                leitura = LerRecursos();
                if (leitura.Ram == null) throw new InvalidOperationException("O Windows não informou o uso de memória.");
                ram[i] = leitura.Ram.Value;
            }
            leitura.Ram = ram.Average();
            leitura.Cpu = monitor.Cpu();
            return leitura;
        }
    }
}
