/*
 * Gathers Windows system information for display and manages the current user's startup entries.
 * Process, service, drive, network, device and GPU readers each return a fresh array of
 * InfoSistema rows and skip items that fail to read. Startup entries are read from the registry
 * Run keys and the Startup folders. Only string-typed values under the current user's Run key can
 * be disabled; disabling first saves a backup under a private registry key and then deletes the
 * Run value, and restoring writes the backup back and deletes it. A detailed hardware reader turns
 * WMI classes into grouped, numbered DadoHardware rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace SelviTec
{
    /// <summary>
    /// Stateless readers; each call queries the system again, and rows for items that throw the
    /// caught exception types are dropped, so the rest of the list is still returned.
    /// </summary>
    internal static class Sistema
    {
        /// <summary>
        /// Builds one row per process with its working set in MiB and a 24x24 icon, falling back to
        /// the generic application icon. The raw byte count is passed as the last constructor
        /// argument, and the list is sorted descending by Ordem.
        /// </summary>
        internal static InfoSistema[] Processos()
        {
            List<InfoSistema> itens = new List<InfoSistema>();
            foreach (System.Diagnostics.Process processo in System.Diagnostics.Process.GetProcesses())
            {
                // Each Process from GetProcesses is disposed after its row is built, including
                // when it is skipped by an exception.
                using (processo)
                {
                    try
                    {
                        // A process that exits between enumeration and this read throws
                        // InvalidOperationException, which the outer catch handles by skipping the
                        // process.
                        long memoria = processo.WorkingSet64;
                        InfoSistema item = new InfoSistema(processo.ProcessName, Memoria(memoria), "PID " + processo.Id + " · Memória residente", memoria);
                        try
                        {
                            // MainModule often throws for protected processes or processes of a
                            // different bitness; this inner catch swallows any exception so the
                            // process still gets a row with the fallback icon.
                            using (System.Drawing.Icon icone = System.Drawing.Icon.ExtractAssociatedIcon(processo.MainModule.FileName))
                            {
                                if (icone != null)
                                {
                                    System.Windows.Media.Imaging.BitmapSource visual = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icone.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(24, 24));
                                    // Freeze makes the WPF bitmap immutable, so it can be used
                                    // from a thread other than the one that created it.
                                    visual.Freeze();
                                    item.Icone = visual;
                                }
                            }
                        }
                        catch (Exception) { }
                        if (item.Icone == null)
                        {
                            // A clone is disposed here instead of the shared
                            // SystemIcons.Application instance, which must stay usable for later
                            // processes.
                            using (System.Drawing.Icon icone = (System.Drawing.Icon)System.Drawing.SystemIcons.Application.Clone())
                            {
                                System.Windows.Media.Imaging.BitmapSource visual = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icone.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(24, 24));
                                visual.Freeze();
                                item.Icone = visual;
                            }
                        }
                        itens.Add(item);
                    }
                    catch (InvalidOperationException) { }
                    catch (System.ComponentModel.Win32Exception) { }
                }
            }
            return itens.OrderByDescending(item => item.Ordem).ToArray();
        }

        /// <summary>
        /// One row per installed service: display name as title, Portuguese status text as value
        /// and the short service name as detail, sorted by title with a culture-aware,
        /// case-insensitive comparison.
        /// </summary>
        internal static InfoSistema[] Servicos()
        {
            List<InfoSistema> itens = new List<InfoSistema>();
            foreach (System.ServiceProcess.ServiceController servico in System.ServiceProcess.ServiceController.GetServices())
            {
                using (servico)
                {
                    try
                    {
                        // Reading Status can throw for a service that was removed or cannot be
                        // queried; such a service is left out.
                        itens.Add(new InfoSistema(servico.DisplayName, EstadoServico(servico.Status), servico.ServiceName, 0));
                    }
                    catch (InvalidOperationException) { }
                    catch (System.ComponentModel.Win32Exception) { }
                }
            }
            return itens.OrderBy(item => item.Titulo, StringComparer.CurrentCultureIgnoreCase).ToArray();
        }

        /// <summary>
        /// Maps five states to Portuguese labels; the other states, such as ContinuePending and
        /// PausePending, fall back to the enum name.
        /// </summary>
        private static string EstadoServico(System.ServiceProcess.ServiceControllerStatus estado)
        {
            switch (estado)
            {
                case System.ServiceProcess.ServiceControllerStatus.Running: return "Em execução";
                case System.ServiceProcess.ServiceControllerStatus.Stopped: return "Parado";
                case System.ServiceProcess.ServiceControllerStatus.Paused: return "Pausado";
                case System.ServiceProcess.ServiceControllerStatus.StartPending: return "Iniciando";
                case System.ServiceProcess.ServiceControllerStatus.StopPending: return "Parando";
                default: return estado.ToString();
            }
        }

        /// <summary>
        /// Lists only fixed drives that are ready, with free and total space in GiB using pt-BR
        /// formatting; for example, 53687091200 free bytes gives "50,0 GiB livres".
        /// </summary>
        internal static InfoSistema[] Discos()
        {
            List<InfoSistema> itens = new List<InfoSistema>();
            foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
            {
                try
                {
                    // IsReady is checked before the size properties, because reading them on a
                    // drive that is not ready throws IOException.
                    if (!drive.IsReady || drive.DriveType != System.IO.DriveType.Fixed) { continue; }
                    double livre = drive.AvailableFreeSpace / 1073741824.0, total = drive.TotalSize / 1073741824.0;
                    string uso = string.Format(Portugues, "{0:N1} GiB livres de {1:N1} GiB", livre, total);
                    itens.Add(new InfoSistema(drive.Name, uso, drive.VolumeLabel + " · " + drive.DriveFormat));
                }
                catch (System.IO.IOException) { } catch (UnauthorizedAccessException) { }
            }
            return itens.ToArray();
        }

        /// <summary>
        /// One row per non-loopback interface; the detail has three lines separated by \n: the
        /// description, the IPv4 addresses and the DNS servers.
        /// </summary>
        internal static InfoSistema[] Rede()
        {
            List<InfoSistema> itens = new List<InfoSistema>();
            foreach (System.Net.NetworkInformation.NetworkInterface rede in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (rede.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback) { continue; }
                try
                {
                    System.Net.NetworkInformation.IPInterfaceProperties props = rede.GetIPProperties();
                    // Only InterNetwork (IPv4) unicast addresses are kept, while DNS servers of
                    // every address family are listed; an empty join shows "indisponível".
                    string ip = string.Join(", ", props.UnicastAddresses.Where(endereco => endereco.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(endereco => endereco.Address.ToString()));
                    string dns = string.Join(", ", props.DnsAddresses.Select(endereco => endereco.ToString()));
                    string estado = rede.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                        ? "Conectado" : "Desconectado";
                    itens.Add(new InfoSistema(rede.Name, estado, rede.Description + "\nIPv4 · " + (ip.Length == 0 ? "indisponível" : ip) + "\nDNS · " + (dns.Length == 0 ? "indisponível" : dns)));
                }
                catch (System.Net.NetworkInformation.NetworkInformationException) { }
                catch (NotSupportedException) { }
            }
            return itens.ToArray();
        }

        /// <summary>
        /// Builds the summary rows: processor, operating system, physical memory, then one row per
        /// object returned by the two WMI queries.
        /// </summary>
        internal static InfoSistema[] Dispositivo()
        {
            List<InfoSistema> itens = new List<InfoSistema>();
            using (RegistryKey cpu = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
            {
                // A missing key shows "Indisponível"; a missing value becomes an empty string
                // through Convert.ToString, so Trim does not throw.
                itens.Add(new InfoSistema("Processador", cpu == null ? "Indisponível" : Convert.ToString(cpu.GetValue("ProcessorNameString")).Trim(), Environment.ProcessorCount + " processadores lógicos"));
            }
            using (RegistryKey so = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                string build = so == null ? "" : Convert.ToString(so.GetValue("CurrentBuildNumber"));
                string versao = so == null ? "" : Convert.ToString(so.GetValue("DisplayVersion"));
                // The name comes only from the build number. "22631" gives Windows 11 and "19045"
                // gives Windows 10; an empty or unparsable build, as when the key is missing, also
                // gives Windows 10.
                int compilacao; string nome = int.TryParse(build, out compilacao) && compilacao >= 22000 ? "Windows 11" : "Windows 10";
                itens.Add(new InfoSistema("Sistema operacional", nome + " " + versao, "Compilação " + build + " · " + (Environment.Is64BitOperatingSystem ? "64 bits" : "32 bits")));
            }
            // A new MonitorSistema is created on every call; a null RamTotal shows "Indisponível",
            // and a value is formatted N1 in pt-BR, for example 15,8 GiB.
            Leitura leitura = new MonitorSistema().Ler();
            itens.Add(new InfoSistema("Memória física", leitura.RamTotal.HasValue ? leitura.RamTotal.Value.ToString("N1", Portugues) + " GiB" : "Indisponível", "Memória utilizável pelo Windows"));
            // AdicionarWmi adds one row per returned object, so a machine with two video adapters
            // gets two "Placa de vídeo" rows. For Computador, Model is the value and Manufacturer
            // the detail.
            AdicionarWmi(itens, "SELECT Name, DriverVersion FROM Win32_VideoController", "Placa de vídeo", "Name", "DriverVersion");
            AdicionarWmi(itens, "SELECT Manufacturer, Model FROM Win32_ComputerSystem", "Computador", "Model", "Manufacturer");
            return itens.ToArray();
        }

        /// <summary>
        /// One row per video controller. Unlike AdicionarWmi, this query has no timeout options and
        /// no catch, so WMI errors reach the caller.
        /// </summary>
        internal static InfoSistema[] Gpus()
        {
            List<InfoSistema> itens = new List<InfoSistema>();
            using (System.Management.ManagementObjectSearcher busca = new System.Management.ManagementObjectSearcher("SELECT Name, DriverVersion, AdapterCompatibility, PNPDeviceID FROM Win32_VideoController"))
            using (System.Management.ManagementObjectCollection objetos = busca.Get())
            {
                foreach (System.Management.ManagementObject objeto in objetos)
                    using (objeto)
                    {
                        string nome = Convert.ToString(objeto["Name"]);
                        string fornecedor = Convert.ToString(objeto["AdapterCompatibility"]);
                        string pnp = Convert.ToString(objeto["PNPDeviceID"]);
                        // The vendor from AdapterCompatibility is replaced when PNPDeviceID starts
                        // with one of two PCI vendor prefixes; a null ID becomes an empty string
                        // and matches neither.
                        if (pnp.StartsWith(@"PCI\VEN_10DE&", StringComparison.OrdinalIgnoreCase))
                        { fornecedor = "NVIDIA"; }
                        else if (pnp.StartsWith(@"PCI\VEN_1002&", StringComparison.OrdinalIgnoreCase))
                        { fornecedor = "AMD"; }
                        itens.Add(new InfoSistema(nome, fornecedor, "Driver · " + Convert.ToString(objeto["DriverVersion"])));
                    }
            }
            return itens.ToArray();
        }

        /// <summary>
        /// Adds one row per returned object, using titulo as the title and the named properties as
        /// value and detail. Any failure adds a single fallback row, and rows added before a
        /// failure partway through enumeration are kept.
        /// </summary>
        private static void AdicionarWmi(List<InfoSistema> itens, string consulta, string titulo, string valor, string detalhe)
        {
            try
            {
                // The three-second timeout bounds a hung WMI provider; ReturnImmediately false
                // makes Get enumerate all results before returning.
                System.Management.EnumerationOptions opcoes = new System.Management.EnumerationOptions { Timeout = TimeSpan.FromSeconds(3), ReturnImmediately = false };
                using (System.Management.ManagementObjectSearcher pesquisa = new System.Management.ManagementObjectSearcher(@"root\CIMV2", consulta, opcoes))
                using (System.Management.ManagementObjectCollection objetos = pesquisa.Get())
                    foreach (System.Management.ManagementObject objeto in objetos)
                        using (objeto) { itens.Add(new InfoSistema(titulo, Convert.ToString(objeto[valor]), Convert.ToString(objeto[detalhe]))); }
            }
            catch (System.Management.ManagementException) { itens.Add(new InfoSistema(titulo, "Indisponível", "O Windows não forneceu a informação.")); }
            catch (UnauthorizedAccessException) { itens.Add(new InfoSistema(titulo, "Acesso restrito", "")); }
            catch (System.Runtime.InteropServices.COMException) { itens.Add(new InfoSistema(titulo, "Indisponível", "")); }
        }

        /// <summary>
        /// Converts bytes to MiB, rounded with pt-BR grouping; for example, 1572864000 bytes gives
        /// 1500 MiB, formatted "1.500 MiB".
        /// </summary>
        internal static string Memoria(long bytes) { return (bytes / 1048576.0).ToString("N0", Portugues) + " MiB"; }
        /// <summary>
        /// Set when the type is initialized, before any method of the class runs, even though it is
        /// declared after its users.
        /// </summary>
        private static readonly CultureInfo Portugues = CultureInfo.GetCultureInfo("pt-BR");
    }

    /// <summary>
    /// One startup entry row. The public properties are for display; the internal fields hold the
    /// backup value name and the command and kind read at listing time, which Alterar compares with
    /// the registry before changing anything.
    /// </summary>
    internal sealed class EntradaInicializacao
    {
        public string Titulo { get; internal set; }
        public string Comando { get; internal set; }
        public string Estado { get; internal set; }
        public bool PodeDesativar { get; internal set; }
        public bool PodeRestaurar { get; internal set; }
        /// <summary>
        /// Registry value name under Copias, produced by Identificador from Titulo.
        /// </summary>
        internal string ChaveCopia;
        /// <summary>
        /// Null unless the entry is a string-typed value under the current user's Run key.
        /// </summary>
        internal string ComandoOriginal;
        internal RegistryValueKind TipoOriginal;
        /// <summary>
        /// Text built from Titulo, one for the disable action and one for the restore action.
        /// </summary>
        public string NomeDesativar { get { return "Desativar inicialização de " + Titulo; } }
        public string NomeRestaurar { get { return "Restaurar inicialização de " + Titulo; } }
    }

    internal static class Inicializacao
    {
        private const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Each backup is a MultiString value named by the entry's hash id, holding {name, value
        /// kind as a number, command, "1"}.
        /// </summary>
        private const string Copias = @"Software\SelviTec\Inicializacao\v1";

        /// <summary>
        /// Merges the current user's Run values with their backups; backups with no Run value left
        /// become disabled entries that can be restored. Machine-wide and Startup-folder entries
        /// are added as read-only rows.
        /// </summary>
        internal static EntradaInicializacao[] Listar()
        {
            List<EntradaInicializacao> itens = new List<EntradaInicializacao>();
            Dictionary<string, string[]> copias = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            using (RegistryKey copia = Registry.CurrentUser.OpenSubKey(Copias))
            {
                if (copia != null) foreach (string id in copia.GetValueNames())
                {
                    string[] valor = copia.GetValue(id, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string[];
                    // Any malformed backup aborts the whole listing with an exception and leaves
                    // it untouched. A valid one has 4 items, the marker "1", a name that hashes to
                    // its value name, and kind 1 or 2, the numeric values of
                    // RegistryValueKind.String and ExpandString.
                    if (valor == null || valor.Length != 4 || valor[3] != "1" || Identificador(valor[0]) != id || (valor[1] != "1" && valor[1] != "2")) { throw new InvalidOperationException("Há uma cópia de inicialização inválida. Ela foi preservada para revisão."); }
                    // Keyed by the original name with case-insensitive comparison, like registry
                    // value names.
                    copias[valor[0]] = valor;
                }
            }
            using (RegistryKey atual = Registry.CurrentUser.OpenSubKey(Run))
            {
                if (atual != null) foreach (string nome in atual.GetValueNames())
                {
                    // backup stays null when the entry has no saved copy.
                    string[] backup; copias.TryGetValue(nome, out backup);
                    object valor = atual.GetValue(nome, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    RegistryValueKind tipo = atual.GetValueKind(nome);
                    // Only string values can be disabled; binary or DWORD values are listed but
                    // PodeDesativar stays false.
                    bool editavel = valor is string && (tipo == RegistryValueKind.String || tipo == RegistryValueKind.ExpandString);
                    itens.Add(new EntradaInicializacao { Titulo = nome, Comando = Convert.ToString(valor), ComandoOriginal = editavel ? (string)valor : null, TipoOriginal = tipo, Estado = "Conta atual · Entrada registrada", PodeDesativar = editavel, PodeRestaurar = backup != null, ChaveCopia = Identificador(nome) });
                    // After this loop, copias holds only backups whose Run value no longer exists.
                    copias.Remove(nome);
                }
            }
            foreach (KeyValuePair<string, string[]> par in copias) { itens.Add(new EntradaInicializacao { Titulo = par.Key, Comando = par.Value[2], Estado = "Desativado pelo SelviTec · Cópia disponível", PodeRestaurar = true, ChaveCopia = Identificador(par.Key) }); }
            // A 32-bit process on 64-bit Windows would see the 32-bit view as Default, so the
            // 64-bit view is named there. The 32-bit view is read separately on 64-bit systems
            // and listed with its own label.
            LerMaquina(itens, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default, "Todos os usuários");
            // The 32-bit view is read only on 64-bit systems, since on 32-bit systems Default is
            // already the only view.
            if (Environment.Is64BitOperatingSystem) { LerMaquina(itens, RegistryView.Registry32, "Todos os usuários · 32 bits"); }
            LerPasta(itens, Environment.SpecialFolder.Startup, "Pasta de inicialização da conta");
            LerPasta(itens, Environment.SpecialFolder.CommonStartup, "Pasta de inicialização compartilhada");
            // Restorable entries come first, then all entries by title, culture-aware and
            // case-insensitive.
            return itens.OrderByDescending(item => item.PodeRestaurar).ThenBy(item => item.Titulo, StringComparer.CurrentCultureIgnoreCase).ToArray();
        }

        /// <summary>
        /// Opens, creating them if missing, the backup key and the Run key for writing, and holds a
        /// BloqueioUsuario for the whole change.
        /// </summary>
        internal static void Alterar(EntradaInicializacao item, bool restaurar)
        {
            using (BloqueioUsuario usuario = new BloqueioUsuario())
            using (RegistryKey copia = Registry.CurrentUser.CreateSubKey(Copias))
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(Run))
                Alterar(item, restaurar, copia, run);
        }

        /// <summary>
        /// Restores or disables one entry. Before any write it checks that the registry still
        /// matches what was listed or saved, and on a mismatch it throws without changing anything.
        /// </summary>
        internal static void Alterar(EntradaInicializacao item, bool restaurar, RegistryKey copia, RegistryKey run)
        {
            object valorCopia = copia.GetValue(item.ChaveCopia, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            string[] backup = valorCopia as string[];
            // A backup value that is not a string array is never overwritten or used.
            if (valorCopia != null && backup == null) { throw new InvalidOperationException("A cópia tem um formato inesperado e foi preservada."); }
            object atual = run.GetValue(item.Titulo, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            if (restaurar)
            {
                // Restoring needs a backup with the same shape that Listar accepts, saved under
                // this exact title.
                if (backup == null || backup.Length != 4 || backup[0] != item.Titulo || (backup[1] != "1" && backup[1] != "2") || backup[3] != "1") { throw new InvalidOperationException("A cópia anterior não está disponível."); }
                RegistryValueKind tipoBackup = (RegistryValueKind)int.Parse(backup[1], CultureInfo.InvariantCulture);
                // A Run value that already exists is accepted only if it matches the backup in
                // both text and kind; a missing value is simply written.
                if (atual != null && (!(atual is string) || (string)atual != backup[2] || run.GetValueKind(item.Titulo) != tipoBackup)) { throw new InvalidOperationException("A entrada mudou fora do SelviTec. O valor atual e a cópia foram preservados."); }
                run.SetValue(item.Titulo, backup[2], tipoBackup); run.Flush();
                // The value is read back and checked before the backup is deleted, so if the write
                // did not take effect the backup stays available.
                if (!string.Equals(run.GetValue(item.Titulo, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string, backup[2], StringComparison.Ordinal) || run.GetValueKind(item.Titulo) != tipoBackup) { throw new InvalidOperationException("O Windows não confirmou a restauração."); }
                // The false argument keeps DeleteValue from throwing if the backup is already
                // gone.
                copia.DeleteValue(item.ChaveCopia, false); copia.Flush();
                return;
            }
            // Disabling needs the current value to be the same string and kind that Listar
            // recorded in ComandoOriginal and TipoOriginal.
            if (!item.PodeDesativar || !(atual is string) || (string)atual != item.ComandoOriginal || run.GetValueKind(item.Titulo) != item.TipoOriginal) { throw new InvalidOperationException("A entrada mudou desde a última leitura. Atualize a lista."); }
            // An existing backup is reused only if it is identical to the one that would be
            // written now; any other backup blocks the change.
            if (backup != null && (backup.Length != 4 || backup[0] != item.Titulo || backup[2] != (string)atual || (backup[1] != ((int)item.TipoOriginal).ToString(CultureInfo.InvariantCulture) || backup[3] != "1"))) { throw new InvalidOperationException("Já existe uma cópia diferente. Restaure-a antes de fazer outra alteração."); }
            if (backup == null)
            {
                // The backup is written and flushed before the Run value is deleted, so the
                // command can be recovered if the deletion fails.
                copia.SetValue(item.ChaveCopia, new[] { item.Titulo, ((int)item.TipoOriginal).ToString(CultureInfo.InvariantCulture), (string)atual, "1" }, RegistryValueKind.MultiString);
                copia.Flush();
            }
            run.DeleteValue(item.Titulo, false); run.Flush();
            // A value still present after the deletion means it was not removed; the backup is
            // kept for a later attempt.
            if (run.GetValue(item.Titulo) != null) { throw new InvalidOperationException("O Windows não confirmou a desativação. A cópia foi mantida."); }
        }

        /// <summary>
        /// Upper-cases the name with the invariant culture, hashes its UTF-8 bytes with SHA-256 and
        /// returns 64 upper-case hex characters, so names that differ only in case share one id.
        /// </summary>
        private static string Identificador(string nome)
        { using (SHA256 hash = SHA256.Create()) return BitConverter.ToString(hash.ComputeHash(Encoding.UTF8.GetBytes(nome.ToUpperInvariant()))).Replace("-", ""); }

        /// <summary>
        /// Adds read-only rows from the machine-wide Run key in the given view; PodeDesativar and
        /// PodeRestaurar stay false, and a missing key adds nothing.
        /// </summary>
        private static void LerMaquina(List<EntradaInicializacao> itens, RegistryView view, string origem)
        {
            using (RegistryKey maquina = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (RegistryKey chave = maquina.OpenSubKey(Run))
            {
                if (chave == null) { return; }
                foreach (string nome in chave.GetValueNames()) itens.Add(new EntradaInicializacao
                {
                    Titulo = nome, Comando = Convert.ToString(chave.GetValue(nome, null, RegistryValueOptions.DoNotExpandEnvironmentNames)),
                    Estado = origem + " · Gerencie pelo Windows" });
            }
        }

        /// <summary>
        /// Adds one read-only row per file in the Startup folder, skipping desktop.ini, with the
        /// file name without extension as title and the full path as command.
        /// </summary>
        private static void LerPasta(List<EntradaInicializacao> itens, Environment.SpecialFolder pasta, string origem)
        {
            string caminho = Environment.GetFolderPath(pasta);
            if (!System.IO.Directory.Exists(caminho)) { return; }
            foreach (string arquivo in System.IO.Directory.GetFiles(caminho))
                if (!string.Equals(System.IO.Path.GetFileName(arquivo), "desktop.ini", StringComparison.OrdinalIgnoreCase))
                    itens.Add(new EntradaInicializacao { Titulo = System.IO.Path.GetFileNameWithoutExtension(arquivo), Comando = arquivo, Estado = origem + " · Gerencie pelo Windows" });
        }
    }

    /// <summary>
    /// Immutable row for the hardware details: group, field label and display value.
    /// </summary>
    internal sealed class DadoHardware
    {
        public string Grupo { get; private set; }
        public string Campo { get; private set; }
        public string Valor { get; private set; }

        internal DadoHardware(string grupo, string campo, string valor)
        {
            Grupo = grupo;
            Campo = campo;
            Valor = valor;
        }
    }

    internal static class HardwareDetalhado
    {
        /// <summary>
        /// Reads the WMI classes in a fixed order of groups, then adds Sistema rows that include
        /// Dispositivo's output, which runs its own registry and WMI reads again.
        /// </summary>
        internal static DadoHardware[] Ler()
        {
            List<DadoHardware> itens = new List<DadoHardware>();
            LerClasse(itens, "Processador", "Win32_Processor", new[] { "Name", "Manufacturer", "NumberOfCores", "NumberOfLogicalProcessors", "MaxClockSpeed", "SocketDesignation", "L2CacheSize", "L3CacheSize", "VirtualizationFirmwareEnabled" },
                new[] { "Modelo", "Fabricante", "Núcleos físicos", "Processadores lógicos", "Clock máximo informado (MHz)", "Soquete informado", "Cache L2 (KiB)", "Cache L3 (KiB)", "Virtualização no firmware" });
            LerClasse(itens, "Placa-mãe", "Win32_BaseBoard", new[] { "Manufacturer", "Product", "Version" }, new[] { "Fabricante", "Modelo", "Versão" });
            LerClasse(itens, "BIOS", "Win32_BIOS", new[] { "Manufacturer", "SMBIOSBIOSVersion", "ReleaseDate" }, new[] { "Fabricante", "Versão", "Data informada" });
            LerClasse(itens, "Memória", "Win32_PhysicalMemory", new[] { "DeviceLocator", "Manufacturer", "PartNumber", "Capacity", "ConfiguredClockSpeed", "SMBIOSMemoryType", "ConfiguredVoltage" },
                new[] { "Slot", "Fabricante", "Modelo", "Capacidade (bytes)", "Taxa configurada informada", "Tipo SMBIOS", "Tensão configurada (mV)" });
            LerClasse(itens, "Slots", "Win32_PhysicalMemoryArray", new[] { "MemoryDevices", "MaxCapacityEx" }, new[] { "Slots informados", "Capacidade máxima informada (KiB)" });
            LerClasse(itens, "Gráficos", "Win32_VideoController", new[] { "Name", "DriverVersion", "VideoProcessor", "CurrentHorizontalResolution", "CurrentVerticalResolution", "CurrentRefreshRate" },
                new[] { "Modelo", "Driver", "Processador gráfico", "Resolução horizontal", "Resolução vertical", "Atualização informada (Hz)" });
            LerClasse(itens, "Armazenamento", "Win32_DiskDrive", new[] { "Model", "Size", "InterfaceType", "MediaType", "Status" }, new[] { "Modelo", "Capacidade (bytes)", "Interface", "Tipo informado", "Estado informado" });
            itens.Add(new DadoHardware("Sistema", "Computador", Environment.MachineName));
            foreach (InfoSistema item in Sistema.Dispositivo()) { itens.Add(new DadoHardware("Sistema", item.Titulo, item.Valor + " · " + item.Detalhe)); }
            return itens.ToArray();
        }

        /// <summary>
        /// Queries the given properties of a class and adds one row per property per object,
        /// labelled "label · n" with n the 1-based object index, so two memory modules give "Slot ·
        /// 1" and "Slot · 2". rotulos must line up by index with propriedades.
        /// </summary>
        private static void LerClasse(List<DadoHardware> dados, string grupo, string classe, string[] propriedades, string[] rotulos)
        {
            try
            {
                int quantidade = 0;
                using (System.Management.ManagementObjectSearcher busca = new System.Management.ManagementObjectSearcher(@"root\CIMV2", "SELECT " + string.Join(",", propriedades) + " FROM " + classe, new System.Management.EnumerationOptions { Timeout = TimeSpan.FromSeconds(3), ReturnImmediately = false }))
                using (System.Management.ManagementObjectCollection objetos = busca.Get())
                    foreach (System.Management.ManagementObject objeto in objetos)
                        using (objeto)
                        {
                            quantidade++;
                            for (int i = 0; i < propriedades.Length; i++)
                            {
                                // A null property becomes an empty string, which is shown as
                                // "Indisponível" below.
                                string valor = Convert.ToString(objeto[propriedades[i]], CultureInfo.InvariantCulture).Trim();
                                double bytes;
                                // Capacity and Size are converted from bytes to GiB, formatted
                                // with the current culture; 17179869184 becomes 16.0 GiB, with the
                                // decimal separator depending on that culture.
                                if ((propriedades[i] == "Capacity" || propriedades[i] == "Size") && double.TryParse(valor, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out bytes)) { valor = (bytes / 1073741824.0).ToString("N1") + " GiB"; }
                                // Only the three type codes listed here get names; any other code
                                // is shown as its number.
                                if (propriedades[i] == "SMBIOSMemoryType") { if (valor == "26") { valor = "DDR4"; } else if (valor == "34") { valor = "DDR5"; } else if (valor == "24") { valor = "DDR3"; } }
                                dados.Add(new DadoHardware(grupo, rotulos[i] + " · " + quantidade, string.IsNullOrWhiteSpace(valor) ? "Indisponível" : valor));
                            }
                        }
                // A class that returns no objects still adds one row, so every group appears in
                // the result.
                if (quantidade == 0) { dados.Add(new DadoHardware(grupo, "Leitura", "Não informado pelo Windows")); }
            }
            catch (Exception erro) { dados.Add(new DadoHardware(grupo, "Leitura", "Indisponível · " + erro.Message)); }
        }

        /// <summary>
        /// Joins the values of all numbered instances of a field in a group. The " · " suffix on
        /// the prefix keeps a field from matching a longer label that merely starts with the same
        /// word.
        /// </summary>
        internal static string Resumo(IEnumerable<DadoHardware> dados, string grupo, string campo)
        { return string.Join(" · ", dados.Where(d => d.Grupo == grupo && d.Campo.StartsWith(campo + " · ", StringComparison.Ordinal)).Select(d => d.Valor)); }
    }

    /// <summary>
    /// One sensor reading with group, name, unit and a nullable value that is null when no reading
    /// is available.
    /// </summary>
    internal sealed class AmostraSensor
    {
        internal string Grupo;
        internal string Nome;
        internal double? Valor;
        internal string Unidade;

        internal AmostraSensor(string grupo, string nome, double? valor, string unidade)
        {
            Grupo = grupo;
            Nome = nome;
            Valor = valor;
            Unidade = unidade;
        }
    }
}
