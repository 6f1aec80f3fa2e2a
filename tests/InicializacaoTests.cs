/*
 * Runs Inicializacao.Alterar against scratch Run and copy keys under
 * HKCU\Software\SelviTec.Testes. Disabling removes the Run value and stores its details as a
 * multi-string under the item's ChaveCopia. Enabling writes the value back with its original kind
 * and deletes the copy. An entry whose command differs from the one read earlier is refused, and
 * nothing is changed.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace SelviTec.Testes
{
    public class InicializacaoTests
    {
        const string Base = @"Software\SelviTec.Testes";

        [Fact]
        public void DesativarGuardaCopiaERestaurarDevolveComOTipo()
        {
            try
            {
                using (var copia = Registry.CurrentUser.CreateSubKey(Base + @"\Copias"))
                using (var run = Registry.CurrentUser.CreateSubKey(Base + @"\Run"))
                {
                    run.SetValue("App", @"%ProgramFiles%\App\app.exe", RegistryValueKind.ExpandString);
                    var item = new EntradaInicializacao { Titulo = "App", ComandoOriginal = @"%ProgramFiles%\App\app.exe", TipoOriginal = RegistryValueKind.ExpandString, PodeDesativar = true, ChaveCopia = "ID" };
                    Inicializacao.Alterar(item, false, copia, run);
                    Assert.Null(run.GetValue("App"));
                    // The second entry, "2", is the numeric value of
                    // RegistryValueKind.ExpandString, which lets the value kind survive the round
                    // trip.
                    Assert.Equal(new[] { "App", "2", @"%ProgramFiles%\App\app.exe", "1" }, (string[])copia.GetValue("ID"));

                    Inicializacao.Alterar(item, true, copia, run);
                    // DoNotExpandEnvironmentNames reads the raw text; a plain GetValue would
                    // return the path with %ProgramFiles% expanded.
                    Assert.Equal(@"%ProgramFiles%\App\app.exe", run.GetValue("App", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                    Assert.Equal(RegistryValueKind.ExpandString, run.GetValueKind("App"));
                    Assert.Null(copia.GetValue("ID"));
                }
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(Base, false); }
        }

        [Fact]
        public void EntradaAlteradaDesdeALeituraERecusada()
        {
            try
            {
                using (var copia = Registry.CurrentUser.CreateSubKey(Base + @"\Mudou\Copias"))
                using (var run = Registry.CurrentUser.CreateSubKey(Base + @"\Mudou\Run"))
                {
                    run.SetValue("App", "novo.exe");
                    var item = new EntradaInicializacao { Titulo = "App", ComandoOriginal = "antigo.exe", TipoOriginal = RegistryValueKind.String, PodeDesativar = true, ChaveCopia = "ID" };
                    // The Run value now holds novo.exe while the item still expects antigo.exe, so
                    // Alterar throws and both keys stay as they were.
                    Assert.Throws<InvalidOperationException>(() => Inicializacao.Alterar(item, false, copia, run));
                    Assert.Equal("novo.exe", run.GetValue("App"));
                    Assert.Null(copia.GetValue("ID"));
                }
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(Base, false); }
        }
    }
}
