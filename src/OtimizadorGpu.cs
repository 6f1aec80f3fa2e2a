using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace SelviTec
{
    /// <summary>
    /// The per-app graphics preference Windows reads (value name = full executable path, data such
    /// as "GpuPreference=2;") and the restore copies kept beside it. A copy holds the preference
    /// from before Hyper's first change; an empty copy means there was none.
    /// </summary>
    internal sealed class RegistroGpu
    {
        private const string Preferencias = @"Software\Microsoft\DirectX\UserGpuPreferences";
        private const string Copias = @"Software\SelviTec\Gpu\v1";

        internal string[] Jogos() { using (var chave = Registry.CurrentUser.OpenSubKey(Copias)) return chave == null ? new string[0] : chave.GetValueNames().OrderBy(nome => nome, StringComparer.OrdinalIgnoreCase).ToArray(); }
        internal string Ler(string caminho) { return Valor(Preferencias, caminho); }
        internal void Gravar(string caminho, string valor) { Escrever(Preferencias, caminho, valor); }
        /// <summary>
        /// Null when there is no copy; "" when the copy records that there was no preference.
        /// </summary>
        internal string Copia(string caminho) { return Valor(Copias, caminho); }
        internal void Copiar(string caminho, string valor) { Escrever(Copias, caminho, valor); }

        private static string Valor(string chave, string nome) { using (var aberta = Registry.CurrentUser.OpenSubKey(chave)) return aberta == null ? null : aberta.GetValue(nome) as string; }
        /// <summary>
        /// A null value removes the entry.
        /// </summary>
        private static void Escrever(string chave, string nome, string valor)
        {
            using (var aberta = Registry.CurrentUser.CreateSubKey(chave))
            {
                if (valor == null) aberta.DeleteValue(nome, false);
                else aberta.SetValue(nome, valor, RegistryValueKind.String);
                aberta.Flush();
            }
        }
    }

    internal sealed class OtimizadorGpu
    {
        private readonly RegistroGpu registro;

        internal OtimizadorGpu(RegistroGpu registro) { this.registro = registro; }

        internal void Aplicar(string caminho, bool altoDesempenho)
        {
            string atual = registro.Ler(caminho);
            // The copy is saved only once, so applying again keeps the preference from before the
            // first change.
            if (registro.Copia(caminho) == null) registro.Copiar(caminho, atual ?? "");
            // Windows keeps other per-app settings in the same text (for example
            // "SwapEffectUpgradeEnable=1;"), so only the GpuPreference entry is replaced.
            string valor = string.Concat((atual ?? "").Split(';').Where(parte => parte.Length > 0 && !parte.StartsWith("GpuPreference=", StringComparison.OrdinalIgnoreCase)).Select(parte => parte + ";"))
                + "GpuPreference=" + (altoDesempenho ? 2 : 1) + ";";
            registro.Gravar(caminho, valor);
            if (registro.Ler(caminho) != valor) throw new InvalidOperationException("O Windows não manteve a preferência de GPU. A cópia anterior foi preservada.");
        }

        /// <summary>
        /// False when the executable has no copy. The file itself is never needed.
        /// </summary>
        internal bool Restaurar(string caminho)
        {
            string copia = registro.Copia(caminho);
            if (copia == null) return false;
            registro.Gravar(caminho, copia.Length == 0 ? null : copia);
            registro.Copiar(caminho, null);
            return true;
        }
    }

    internal static class JogosDetectados
    {
        /// <summary>
        /// Executable names of well-known games, compared without regard to case.
        /// </summary>
        private static readonly HashSet<string> Conhecidos = new HashSet<string>(new[]
        {
            "cs2.exe", "csgo.exe", "dota2.exe", "hl2.exe", "left4dead2.exe", "portal2.exe", "tf_win64.exe",
            "r5apex.exe", "TslGame.exe", "RocketLeague.exe", "RainbowSix.exe", "destiny2.exe", "Overwatch.exe",
            "GTA5.exe", "RDR2.exe", "witcher3.exe", "Cyberpunk2077.exe", "eldenring.exe", "bg3.exe", "bg3_dx11.exe",
            "RustClient.exe", "Terraria.exe", "eurotrucks2.exe", "Warframe.x64.exe", "Starfield.exe",
            "HogwartsLegacy.exe", "MonsterHunterWorld.exe", "FortniteClient-Win64-Shipping.exe",
            "VALORANT-Win64-Shipping.exe", "League of Legends.exe", "Minecraft.Windows.exe"
        }, StringComparer.OrdinalIgnoreCase);

        internal static string[] Listar(Action<string> log)
        {
            var caminhos = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string biblioteca in BibliotecasSteam(log))
            {
                string comum = Path.Combine(biblioteca, "steamapps", "common");
                if (!Directory.Exists(comum)) continue;
                try { foreach (string arquivo in Directory.EnumerateFiles(comum, "*.exe", SearchOption.AllDirectories)) if (Conhecidos.Contains(Path.GetFileName(arquivo))) caminhos.Add(arquivo); }
                catch (Exception erro) { log("Biblioteca Steam · " + biblioteca + " · " + erro.Message); }
            }
            foreach (Process processo in Process.GetProcesses())
            {
                using (processo)
                {
                    // MainModule throws for processes of other accounts or elevated ones; those are
                    // skipped.
                    try { if (Conhecidos.Contains(processo.ProcessName + ".exe")) caminhos.Add(processo.MainModule.FileName); }
                    catch (Exception) { }
                }
            }
            log(caminhos.Count + " jogos conhecidos detectados.");
            return caminhos.ToArray();
        }

        /// <summary>
        /// Steam's own folder (HKCU SteamPath) and every "path" entry of its libraryfolders.vdf,
        /// where backslashes are written doubled.
        /// </summary>
        private static IEnumerable<string> BibliotecasSteam(Action<string> log)
        {
            string steam;
            using (var chave = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam")) steam = chave == null ? null : chave.GetValue("SteamPath") as string;
            if (string.IsNullOrEmpty(steam)) { log("Steam não encontrado."); return new string[0]; }
            var bibliotecas = new List<string> { steam };
            string lista = Path.Combine(steam, "steamapps", "libraryfolders.vdf");
            if (File.Exists(lista)) foreach (Match m in Regex.Matches(File.ReadAllText(lista), "\"path\"\\s+\"([^\"]*)\"", RegexOptions.IgnoreCase)) bibliotecas.Add(m.Groups[1].Value.Replace(@"\\", @"\"));
            // SteamPath uses forward slashes; GetFullPath normalizes them, so the same folder
            // listed in the file is kept once.
            var unicas = bibliotecas.Select(Path.GetFullPath).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            log("Bibliotecas Steam · " + unicas.Length);
            return unicas;
        }
    }
}
