/*
 * Fixes the RecursosLimitados thresholds, and checks that rules-based analysis caps CPU on battery
 * only when a battery is present.
 */
using Xunit;

namespace SelviTec.Testes
{
    public class HardwarePcTests
    {
        /// <summary>
        /// Two processors count as limited. With three, only a known RAM below 6.0 counts: 5.9 is
        /// limited, while null and 6.0 are not.
        /// </summary>
        [Theory]
        [InlineData(2, null, true)]
        [InlineData(3, null, false)]
        [InlineData(3, 5.9, true)]
        [InlineData(3, 6.0, false)]
        public void RecursosLimitadosPorProcessadoresERam(int processadores, double? ram, bool limitado)
        {
            Assert.Equal(limitado, HardwarePc.RecursosLimitados(processadores, ram));
        }

        [Fact]
        public void EnergiaLimitaCpuNaBateriaSoComBateria()
        {
            ConfiguracaoEnergia notebook = AnalisePc.PorRegras(new HardwarePc { Baterias = 1 }).Energia();
            ConfiguracaoEnergia desktop = AnalisePc.PorRegras(new HardwarePc()).Energia();
            notebook.Validar();
            desktop.Validar();
            Assert.Equal(80u, notebook.MaxDC);
            Assert.Equal(100u, desktop.MaxDC);
            Assert.Equal(desktop.MaxAC, notebook.MaxAC);
        }
    }
}
