/*
 * Drives Ajuste over a PreferenciaRegistro value and a HistoricoRegistro copy store, both on keys
 * under Raiz. The tests check two things: the return values, true when something changed and false
 * when nothing did, and that Restaurar brings back what was there before the first change,
 * including its absence.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace SelviTec.Testes
{
    /// <summary>
    /// Ajuste over a registry preference and the history, built as Painel.CriarAjustes builds them,
    /// on test-owned keys under HKCU.
    /// </summary>
    public class AjusteTests
    {
        const string Raiz = @"Software\SelviTec\TestesAjustes";
        const string Preferencias = Raiz + @"\Preferencias";

        /// <summary>
        /// Each test gets a history rooted at Raiz\Copias\v1. The finally removes the whole Raiz
        /// tree, preferences included, and the false argument keeps that call from throwing when a
        /// test never created the key.
        /// </summary>
        static void Executar(Action<HistoricoRegistro> teste)
        {
            try { teste(new HistoricoRegistro(Raiz + @"\Copias\v1")); }
            finally { Registry.CurrentUser.DeleteSubKeyTree(Raiz, false); }
        }

        static object Valor(string nome)
        {
            // Returns null when the preferences key does not exist yet, so a missing key and a
            // missing value read the same.
            using (var chave = Registry.CurrentUser.OpenSubKey(Preferencias)) return chave == null ? null : chave.GetValue(nome);
        }

        [Fact]
        public void ValorAusenteVoltaAAusenteEAplicarDeNovoNaoMuda()
        {
            Executar(historico =>
            {
                var ajuste = new Ajuste("Ausente", new PreferenciaRegistro(Preferencias, "Ausente"), historico, false);
                bool copia;
                // No copy has been saved yet, so there is nothing to restore.
                Assert.False(ajuste.Restaurar());
                Assert.True(ajuste.Aplicar());
                Assert.Equal(0, Valor("Ausente"));
                // Writing the same 0 again reports no change.
                Assert.False(ajuste.Aplicar());
                // A later change keeps the first copy, the Windows default.
                Assert.True(ajuste.Configurar(true));
                Assert.True(ajuste.Ler(out copia) == true && copia);
                Assert.True(ajuste.Restaurar());
                // The copy recorded the value as absent, so restoring deletes it instead of
                // writing a value.
                Assert.Null(Valor("Ausente"));
                Assert.True(ajuste.Ler(out copia) == null && !copia);
                Assert.False(ajuste.Restaurar());
            });
        }

        [Fact]
        public void ValorDefinidoVoltaAoValorEOutraCopiaFica()
        {
            Executar(historico =>
            {
                historico.Salvar("Outro", false);
                using (var chave = Registry.CurrentUser.CreateSubKey(Preferencias)) chave.SetValue("Definido", 1, RegistryValueKind.DWord);
                var ajuste = new Ajuste("Definido", new PreferenciaRegistro(Preferencias, "Definido"), historico, false);
                bool? anterior;
                // The previous value 1 comes back through anterior as true, and the second call
                // sees false already in place.
                Assert.True(ajuste.Configurar(false, out anterior));
                Assert.True(anterior);
                Assert.False(ajuste.Configurar(false, out anterior));
                Assert.False(anterior);
                Assert.True(ajuste.Restaurar());
                Assert.Equal(1, Valor("Definido"));
                bool? outro;
                Assert.True(historico.Ler("Outro", out outro) && outro == false);
            });
        }
    }
}
