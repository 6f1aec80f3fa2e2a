/*
 * Turns one already-gathered reading, several WMI queries and, if the tool is present, nvidia-smi
 * output into a flat list of sensor samples. Each Sensor is built from one sample and then
 * receives new values through Atualizar, keeping a running minimum and maximum and raising one
 * change notification that covers all of its display strings. Csv writes a set of Sensor objects
 * as semicolon-separated quoted rows. PerfisHyper.Ler checks a small JSON profile and returns a
 * map from allowed setting names to booleans.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SelviTec
{
    internal sealed class Sensor : INotifyPropertyChanged
    {
        public string Grupo { get; private set; }
        public string Nome { get; private set; }
        /// <summary>
        /// A null valor means there is no usable reading. minimo and maximo change only when a
        /// finite value arrives.
        /// </summary>
        double? valor, minimo, maximo;
        readonly string unidade;
        public string Atual { get { return Formatar(valor); } }
        public string Minimo { get { return Formatar(minimo); } }
        public string Maximo { get { return Formatar(maximo); } }
        public event PropertyChangedEventHandler PropertyChanged;

        internal Sensor(AmostraSensor a)
        {
            Grupo = a.Grupo;
            Nome = a.Nome;
            unidade = a.Unidade;
            Atualizar(a.Valor);
        }

        /// <summary>
        /// Null, NaN or infinite input sets valor to null, so Atual shows "—", and leaves the
        /// extremes as they were. Example: with min 10 and max 30, the value 25 keeps both, 35
        /// raises max to 35, and NaN changes only Atual.
        /// </summary>
        internal void Atualizar(double? novo)
        {
            valor = novo;
            if (novo.HasValue && !double.IsNaN(novo.Value) && !double.IsInfinity(novo.Value))
            {
                minimo = minimo.HasValue ? Math.Min(minimo.Value, novo.Value) : novo;
                maximo = maximo.HasValue ? Math.Max(maximo.Value, novo.Value) : novo;
            }
            else valor = null;
            Notificar();
        }

        internal void Zerar()
        {
            // Restarts the extremes at the current value. If valor is null, both become null until
            // the next finite reading arrives.
            minimo = maximo = valor;
            Notificar();
        }

        /// <summary>
        /// "N1" uses the current culture, so the decimal and group separators depend on the
        /// machine. The result has one decimal place followed by the unit.
        /// </summary>
        string Formatar(double? v) { return v.HasValue ? v.Value.ToString("N1") + " " + unidade : "—"; }

        void Notificar()
        {
            // The handler is copied to a local before the null check. An empty property name tells
            // listeners that every property changed, so Atual, Minimo and Maximo refresh together.
            var h = PropertyChanged;
            if (h != null)
                h(this, new PropertyChangedEventArgs(""));
        }
    }

    internal sealed class LeitorSensores
    {
        internal AmostraSensor[] Ler(Leitura leitura)
        {
            var lista = new List<AmostraSensor>();
            lista.Add(new AmostraSensor("Processador", "Uso total", leitura.Cpu, "%"));
            // This value is always null, so it always displays "—".
            lista.Add(new AmostraSensor("Processador", "Temperatura do chip", null, "°C"));
            lista.Add(new AmostraSensor("Memória", "Em uso", leitura.Ram, "%"));
            lista.Add(new AmostraSensor("Memória", "Total utilizável", leitura.RamTotal, "GiB"));
            // Free memory comes from the total and the in-use percentage. For example, 16 GiB at
            // 25% in use gives 16 × 75 / 100 = 12 GiB.
            lista.Add(new AmostraSensor("Memória", "Disponível", leitura.RamTotal * (100d - leitura.Ram) / 100d, "GiB"));
            lista.Add(new AmostraSensor("Armazenamento", "Ocupação " + leitura.Unidade, leitura.Disco, "%"));
            lista.Add(new AmostraSensor("Armazenamento", "Espaço livre " + leitura.Unidade, leitura.DiscoLivre, "GiB"));
            // Converts bytes per second to KiB/s, so 2048 becomes 2.
            lista.Add(new AmostraSensor("Rede", "Recebendo", leitura.Download / 1024d, "KiB/s"));
            lista.Add(new AmostraSensor("Rede", "Enviando", leitura.Upload / 1024d, "KiB/s"));

            Consultar("SELECT Name, CurrentClockSpeed FROM Win32_Processor", item =>
                lista.Add(new AmostraSensor("Processador", "Clock informado · " + Convert.ToString(item["Name"]),
                    Numero(item["CurrentClockSpeed"]), "MHz")));
            Consultar("SELECT Name, PercentDiskTime, DiskReadBytesPersec, DiskWriteBytesPersec FROM Win32_PerfFormattedData_PerfDisk_PhysicalDisk",
                item =>
                {
                    // The aggregate "_Total" instance is skipped, so each physical disk gets its
                    // own group.
                    if (Convert.ToString(item["Name"]) == "_Total") return;
                    string grupo = "Disco " + Convert.ToString(item["Name"]);
                    double? ativo = Numero(item["PercentDiskTime"]);
                    // The reported percentage is capped at 100.
                    lista.Add(new AmostraSensor(grupo, "Atividade informada", ativo.HasValue ? Math.Min(100d, ativo.Value) : (double?)null, "%"));
                    // When Numero returns null, the division also gives null, and the value
                    // displays "—".
                    lista.Add(new AmostraSensor(grupo, "Leitura", Numero(item["DiskReadBytesPersec"]) / 1048576d, "MiB/s"));
                    lista.Add(new AmostraSensor(grupo, "Escrita", Numero(item["DiskWriteBytesPersec"]) / 1048576d, "MiB/s"));
                });
            // Keys are engine instance names with the process prefix removed. Usage from every
            // process on the same 3D engine is summed under one key.
            var engines = new Dictionary<string, double>();
            Consultar("SELECT Name, UtilizationPercentage FROM Win32_PerfFormattedData_GPUPerformanceCounters_GPUEngine",
                item =>
                {
                    string nome = Convert.ToString(item["Name"]);
                    double? uso = Numero(item["UtilizationPercentage"]);
                    if (!nome.EndsWith("engtype_3D", StringComparison.OrdinalIgnoreCase) || !uso.HasValue) return;
                    // A name such as "pid_1234_rest" becomes "rest".
                    string gpu = Regex.Replace(nome, @"^pid_\d+_", "");
                    double atual;
                    engines.TryGetValue(gpu, out atual);
                    engines[gpu] = atual + uso.Value;
                });
            // Reports the busiest 3D engine, capped at 100. The value is null when no matching row
            // was read, including when the query failed.
            lista.Add(new AmostraSensor("GPU · Windows", "Engine 3D mais ocupado",
                engines.Count > 0 ? Math.Min(100d, engines.Values.Max()) : (double?)null, "%"));

            LerNvidia(lista);
            return lista.ToArray();
        }

        /// <summary>
        /// Parses with the invariant culture. Unparseable, negative, NaN or infinite values give
        /// null. For example, "12.5" gives 12.5, while "-1" and non-numeric text give null.
        /// </summary>
        static double? Numero(object valor)
        {
            double parsed;
            return double.TryParse(Convert.ToString(valor, CultureInfo.InvariantCulture),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) && parsed >= 0 &&
                !double.IsInfinity(parsed) && !double.IsNaN(parsed) ? (double?)parsed : null;
        }

        /// <summary>
        /// Runs the query against root\CIMV2 with a 2-second timeout and disposes each object after
        /// its callback. The listed exceptions are swallowed, so a failing query only adds fewer
        /// samples, and samples added before the failure stay in the list.
        /// </summary>
        static void Consultar(string query, Action<ManagementObject> usar)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    new ManagementScope("root\\CIMV2"), new ObjectQuery(query),
                    new EnumerationOptions { Timeout = TimeSpan.FromSeconds(2), ReturnImmediately = false }))
                {
                    using (var itens = searcher.Get())
                        foreach (ManagementObject item in itens) using (item) usar(item);
                }
            }
            catch (ManagementException) { }
            catch (UnauthorizedAccessException) { }
            catch (COMException) { }
        }

        static void LerNvidia(List<AmostraSensor> lista)
        {
            // The system directory is checked first, then the Program Files location. If neither
            // file exists, nothing is added.
            string caminho = new[] {
                Path.Combine(Environment.SystemDirectory, "nvidia-smi.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "NVIDIA Corporation", "NVSMI", "nvidia-smi.exe")
            }.FirstOrDefault(File.Exists);
            if (caminho == null) return;

            try
            {
                var psi = new ProcessStartInfo(caminho, "--query-gpu=index,utilization.gpu,temperature.gpu,memory.used,memory.total,clocks.gr,power.draw,fan.speed --format=csv,noheader,nounits")
                { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
                using (var p = Process.Start(psi))
                {
                    // Both streams are read asynchronously before waiting. This keeps a full
                    // output pipe from stalling the process while WaitForExit is waiting.
                    Task<string> saida = p.StandardOutput.ReadToEndAsync(), erro = p.StandardError.ReadToEndAsync();
                    // A run longer than 2 seconds is killed and a nonzero exit code is ignored. In
                    // both cases no GPU rows are added.
                    if (!p.WaitForExit(2000)) { p.Kill(); return; }
                    if (p.ExitCode != 0) return;
                    foreach (string linha in saida.GetAwaiter().GetResult().Split('\n'))
                    {
                        var campos = linha.Trim().Split(',');
                        // Lines without exactly eight fields are skipped, including the empty text
                        // after the final newline.
                        if (campos.Length != 8) continue;
                        string[] nomes = { "Uso", "Temperatura", "VRAM em uso", "VRAM total", "Clock gráfico", "Potência", "Ventoinha" };
                        string[] unidades = { "%", "°C", "MiB", "MiB", "MHz", "W", "%" };
                        // Field 0 is the GPU index and goes into the group name. Fields 1–7 line
                        // up with nomes and unidades by position, hence i - 1.
                        for (int i = 1; i < campos.Length; i++)
                            lista.Add(new AmostraSensor("NVIDIA · GPU " + campos[0].Trim(), nomes[i - 1], Numero(campos[i].Trim()), unidades[i - 1]));
                    }
                    // Waits for the error stream read to finish. Its text is discarded.
                    erro.GetAwaiter().GetResult();
                }
            }
            catch (System.ComponentModel.Win32Exception) { }
            catch (InvalidOperationException) { }
        }

        /// <summary>
        /// Writes a header, then one row per sensor with every field quoted by Escapar. The
        /// timestamp is taken separately for each row in the sortable "s" format, so rows can
        /// differ slightly.
        /// </summary>
        internal static string Csv(IEnumerable<Sensor> sensores)
        {
            var t = new StringBuilder("Data;Grupo;Sensor;Atual;Minimo;Maximo\r\n");
            foreach (var s in sensores)
                t.AppendLine(string.Join(";", new[] { DateTime.Now.ToString("s"), s.Grupo, s.Nome, s.Atual, s.Minimo, s.Maximo }.Select(Escapar)));
            return t.ToString();
        }
        /// <summary>
        /// Wraps the text in quotes and doubles inner quotes. For example, a"b becomes "a""b".
        /// </summary>
        internal static string Escapar(string texto) { return "\"" + texto.Replace("\"", "\"\"") + "\""; }
    }

    internal static class PerfisHyper
    {
        /// <summary>
        /// The length limit is checked before parsing. Formato must equal "HyperPerfil1", and
        /// Ajustes must be an object with between one and permitidos.Length entries. Every key must
        /// be in permitidos and every value a JSON boolean. Any violation throws
        /// InvalidOperationException and no partial result is returned.
        /// </summary>
        internal static Dictionary<string, bool> Ler(string json, string[] permitidos)
        {
            if (json.Length > 65536) throw new InvalidOperationException("Arquivo de perfil muito grande.");
            var serializer = new JavaScriptSerializer { MaxJsonLength = 65536, RecursionLimit = 8 };
            var arquivo = serializer.DeserializeObject(json) as Dictionary<string, object>;
            // object.Equals compares the deserialized string by value.
            if (arquivo == null || !arquivo.ContainsKey("Formato") || !object.Equals(arquivo["Formato"], "HyperPerfil1") ||
                !arquivo.ContainsKey("Ajustes")) throw new InvalidOperationException("Formato de perfil inválido.");
            var ajustes = arquivo["Ajustes"] as Dictionary<string, object>;
            if (ajustes == null || ajustes.Count == 0 || ajustes.Count > permitidos.Length) throw new InvalidOperationException("Lista de ajustes inválida.");
            var resultado = new Dictionary<string, bool>();
            foreach (var item in ajustes)
            {
                if (!permitidos.Contains(item.Key) || !(item.Value is bool))
                    throw new InvalidOperationException("Preferência desconhecida ou valor inválido: " + item.Key);
                resultado.Add(item.Key, (bool)item.Value);
            }
            return resultado;
        }
    }
}
