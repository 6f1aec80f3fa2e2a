/*
 * Tests ConfiguradorEnergia against a fake that plays both the powercfg.exe runner and the plan
 * queries. RegistroEnergia keeps the plan to restore under HKCU\Software\SelviTec\Energia. Aplicar
 * copies the given plan, writes the settings to the copy and activates it, while Restaurar
 * reactivates the saved plan and deletes the copy. The tests cover reuse of a plan already
 * created, a write that Windows ignores, a copy that fails, and the limits in
 * ConfiguracaoEnergia.Validar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace SelviTec.Testes
{
    public class EnergiaTests
    {
        /// <summary>
        /// Stands in for both powercfg.exe and the PowrProf reads: it records each command and
        /// answers the reads from what the commands set. Recusar drops the value writes, as if
        /// Windows had kept the old values.
        /// </summary>
        sealed class WindowsFalso : IConsultaEnergia, IExecutorWindows
        {
            /// <summary>
            /// Argument strings of every powercfg call, in order, so tests can compare the value
            /// writes with the expected commands.
            /// </summary>
            internal readonly List<string> Comandos = new List<string>();
            internal readonly HashSet<Guid> Planos = new HashSet<Guid>();
            internal Guid Ativo;
            internal bool Recusar;
            /// <summary>
            /// Written indices keyed by the AC flag's text, then plan, subgroup and setting, joined
            /// together. LerIndice builds the same key from ValorEnergia.Tomada, so a Tomada of
            /// true reads what /setacvalueindex wrote.
            /// </summary>
            readonly Dictionary<string, uint> indices = new Dictionary<string, uint>();

            internal WindowsFalso(Guid ativo) { Ativo = ativo; Planos.Add(ativo); }

            public void Executar(string programa, string argumentos, Action<string> log)
            {
                Assert.Equal("powercfg.exe", programa);
                Comandos.Add(argumentos);
                string[] p = argumentos.Split(' ');
                // Duplicating a plan that no longer exists fails the way powercfg would, which the
                // failed-copy test relies on.
                if (p[0] == "/duplicatescheme" && !Planos.Contains(Guid.Parse(p[1]))) throw new InvalidOperationException("O Windows retornou 1.");
                if (p[0] == "/duplicatescheme") Planos.Add(Guid.Parse(p[2]));
                if (p[0] == "/setactive") Ativo = Guid.Parse(p[1]);
                if (p[0] == "/delete") Planos.Remove(Guid.Parse(p[1]));
                // With Recusar set the write is dropped, so LerIndice later finds no entry and
                // returns 0.
                if (p[0].EndsWith("valueindex") && !Recusar) indices[(p[0] == "/setacvalueindex") + p[1] + p[2] + p[3]] = uint.Parse(p[4]);
            }

            public PlanoDisponivel[] Listar() { return Planos.Select(id => new PlanoDisponivel { Id = id, Nome = id.ToString() }).ToArray(); }
            public Guid Atual() { return Ativo; }
            public uint LerIndice(Guid plano, ValorEnergia valor) { uint indice; indices.TryGetValue(valor.Tomada.ToString() + plano + valor.Subgrupo + valor.Configuracao, out indice); return indice; }
        }

        /// <summary>
        /// Clears the saved record before and after each test, so a leftover from an earlier run
        /// cannot change what Ler returns.
        /// </summary>
        static void LimparChave() { Registry.CurrentUser.DeleteSubKeyTree(@"Software\SelviTec\Energia", false); }

        [Fact]
        public void AplicarGuardaOPlanoAtivoERestaurarVoltaAEle()
        {
            LimparChave();
            try
            {
                Guid equilibrado = Guid.NewGuid();
                var windows = new WindowsFalso(equilibrado);
                var energia = new ConfiguradorEnergia(windows, new RegistroEnergia(), windows);
                energia.Aplicar(equilibrado, ConfiguracaoEnergia.ParaJogos(), delegate { });
                Guid criado = windows.Ativo;
                Assert.NotEqual(equilibrado, criado);
                // Every ParaJogos setting must be written, in order, to the new plan and not to
                // the original, as one AC or DC command each.
                Assert.Equal(ConfiguracaoEnergia.ParaJogos().Valores().Select(v => (v.Tomada ? "/setacvalueindex " : "/setdcvalueindex ") + criado + " " + v.Subgrupo + " " + v.Configuracao + " " + v.Valor),
                             windows.Comandos.Where(c => c.Contains("valueindex")));
                Assert.Equal(equilibrado, new RegistroEnergia().Ler().Value.Anterior);

                // A second change on the plan made before updates it in place and keeps the first
                // active plan for restoring.
                windows.Comandos.Clear();
                energia.Aplicar(criado, ConfiguracaoEnergia.ParaJogos(), delegate { });
                Assert.DoesNotContain(windows.Comandos, c => c.StartsWith("/duplicatescheme"));
                Assert.Equal(equilibrado, new RegistroEnergia().Ler().Value.Anterior);

                Assert.True(energia.Restaurar(delegate { }));
                Assert.Equal(equilibrado, windows.Ativo);
                Assert.DoesNotContain(criado, windows.Planos);
                Assert.Null(new RegistroEnergia().Ler());
                // With the record gone there is nothing to restore, so a second call returns
                // false.
                Assert.False(energia.Restaurar(delegate { }));
            }
            finally { LimparChave(); }
        }

        [Fact]
        public void ValorNaoConfirmadoFalhaEMantemACopia()
        {
            LimparChave();
            try
            {
                Guid equilibrado = Guid.NewGuid();
                var windows = new WindowsFalso(equilibrado) { Recusar = true };
                // The values read back after writing do not match, so Aplicar throws. The record
                // naming the original plan is still kept for Restaurar.
                Assert.Throws<InvalidOperationException>(() => new ConfiguradorEnergia(windows, new RegistroEnergia(), windows).Aplicar(equilibrado, ConfiguracaoEnergia.ParaJogos(), delegate { }));
                Assert.Equal(equilibrado, new RegistroEnergia().Ler().Value.Anterior);
            }
            finally { LimparChave(); }
        }

        [Fact]
        public void CopiaFalhaMantemOPlanoCriadoAntesParaRestaurar()
        {
            LimparChave();
            try
            {
                Guid equilibrado = Guid.NewGuid();
                var windows = new WindowsFalso(equilibrado);
                var energia = new ConfiguradorEnergia(windows, new RegistroEnergia(), windows);
                energia.Aplicar(equilibrado, ConfiguracaoEnergia.ParaJogos(), delegate { });
                Guid primeiro = windows.Ativo;
                // Starting again from the original plan makes a new copy, criado, which replaces
                // the first copy in the record.
                energia.Aplicar(equilibrado, ConfiguracaoEnergia.ParaJogos(), delegate { });
                Guid criado = windows.Ativo;

                // The list still offers the first plan, which the second change deleted.
                Assert.Throws<InvalidOperationException>(() => energia.Aplicar(primeiro, ConfiguracaoEnergia.ParaJogos(), delegate { }));
                // The failed copy leaves the record as it was: the original plan to restore and
                // the copy from the second change.
                Assert.Equal((equilibrado, criado), new RegistroEnergia().Ler().Value);

                Assert.True(energia.Restaurar(delegate { }));
                Assert.Equal(equilibrado, windows.Ativo);
                Assert.DoesNotContain(criado, windows.Planos);
            }
            finally { LimparChave(); }
        }

        [Fact]
        public void ValidarRecusaOQueOWindowsNaoAceita()
        {
            // The ParaJogos defaults pass, while changing one bound to 4 on battery or to 101 on
            // AC must make Validar throw.
            ConfiguracaoEnergia.ParaJogos().Validar();
            var invertida = ConfiguracaoEnergia.ParaJogos();
            invertida.MaxDC = 4;
            Assert.Throws<InvalidOperationException>(() => invertida.Validar());
            var acima = ConfiguracaoEnergia.ParaJogos();
            acima.MaxAC = 101;
            Assert.Throws<InvalidOperationException>(() => acima.Validar());
        }
    }
}
