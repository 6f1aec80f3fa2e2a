/*
 * Tests the per-executable GPU preference writer and the detection of installed games. The first
 * test runs against the real current-user registry through RegistroGpu. It records whether the
 * DirectX key existed and removes what it created in finally. The second builds a fake library
 * tree on disk and points the SteamPath registry value at it only for the duration of the test.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace SelviTec.Testes
{
    public class OtimizadorGpuTests
    {
        private const string Preferencias = @"Software\Microsoft\DirectX\UserGpuPreferences";

        [Theory]
        [InlineData(null)]
        [InlineData("SwapEffectUpgradeEnable=1;GpuPreference=1;")]
        public void AplicaERestauraAPreferenciaAnterior(string anterior)
        {
            var registro = new RegistroGpu();
            var exe = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "jogo.exe");
            bool existia;
            // Recorded before anything is written, so cleanup deletes the DirectX key only when
            // this test created it.
            using (var chave = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\DirectX")) existia = chave != null;
            try
            {
                if (anterior != null) registro.Gravar(exe, anterior);
                var otimizador = new OtimizadorGpu(registro);
                otimizador.Aplicar(exe, true);
                // Applying twice keeps the copy from before the first change.
                otimizador.Aplicar(exe, true);
                // Aplicar sets GpuPreference to 2 and keeps other settings. With the seeded
                // string, GpuPreference=1 becomes 2 and SwapEffectUpgradeEnable=1 stays, while no
                // prior value gives just "GpuPreference=2;".
                Assert.Equal(anterior == null ? "GpuPreference=2;" : "SwapEffectUpgradeEnable=1;GpuPreference=2;", registro.Ler(exe));
                Assert.Contains(exe, registro.Jogos());
                // The first Restaurar returns true and puts back the exact prior value, null
                // included, and drops the exe from Jogos; a second call returns false.
                Assert.True(otimizador.Restaurar(exe));
                Assert.Equal(anterior, registro.Ler(exe));
                Assert.DoesNotContain(exe, registro.Jogos());
                Assert.False(otimizador.Restaurar(exe));
            }
            finally
            {
                // Writing null clears the value for the temporary exe path, then whatever the test
                // left under Software\SelviTec\Gpu is removed.
                registro.Gravar(exe, null);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\SelviTec\Gpu", false);
                if (!existia) Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\DirectX", false);
            }
        }

        [Fact]
        public void EncontraJogosConhecidosNasBibliotecasSteam()
        {
            var raiz = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string steam = Path.Combine(raiz, "Steam"), outra = Path.Combine(raiz, "Biblioteca");
            // Creates an empty exe under steamapps\common\<jogo>\bin of a library root and returns
            // its full path.
            Func<string, string, string, string> criar = (biblioteca, jogo, exe) =>
            {
                var pasta = Path.Combine(biblioteca, "steamapps", "common", jogo, "bin");
                Directory.CreateDirectory(pasta);
                File.WriteAllText(Path.Combine(pasta, exe), "");
                return Path.Combine(pasta, exe);
            };
            var proprio = criar(steam, "Counter-Strike", "cs2.exe");
            var daLista = criar(outra, "Elden Ring", "eldenring.exe");
            var desconhecido = criar(outra, "Outro", "ferramenta.exe");
            // Writes a minimal libraryfolders.vdf that lists the second library; backslashes are
            // doubled because that format escapes them inside quoted strings.
            File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"),
                "\"libraryfolders\"\n{\n\t\"1\"\n\t{\n\t\t\"path\"\t\t\"" + outra.Replace(@"\", @"\\") + "\"\n\t}\n}\n");
            bool existia;
            using (var valve = Registry.CurrentUser.OpenSubKey(@"Software\Valve")) existia = valve != null;
            var chave = Registry.CurrentUser.CreateSubKey(@"Software\Valve\Steam");
            var antes = chave.GetValue("SteamPath");
            try
            {
                chave.SetValue("SteamPath", steam);
                // Listar must find the known executables in both the SteamPath library and the
                // listed one, but skip the unknown ferramenta.exe; its callback is ignored here.
                var jogos = JogosDetectados.Listar(_ => { });
                Assert.Contains(proprio, jogos);
                Assert.Contains(daLista, jogos);
                Assert.DoesNotContain(desconhecido, jogos);
            }
            finally
            {
                // Puts SteamPath back exactly as found, deleting it when it had no value before.
                if (antes == null) chave.DeleteValue("SteamPath", false); else chave.SetValue("SteamPath", antes);
                chave.Dispose();
                if (!existia) Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valve", false);
                Directory.Delete(raiz, true);
            }
        }
    }
}
