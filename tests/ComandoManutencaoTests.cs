/*
 * Checks that ComandoManutencao.Permitido accepts only exact program and argument pairs. It
 * refuses a different letter case, an unlisted argument, or the same command wrapped in cmd.exe.
 */
using Xunit;

namespace SelviTec.Testes
{
    public class ComandoManutencaoTests
    {
        [Theory]
        [InlineData("ipconfig.exe", "/renew", true)]
        [InlineData("netsh.exe", "winsock reset", true)]
        [InlineData("netsh.exe", "int ip reset", true)]
        [InlineData("ie4uinit.exe", "-show", true)]
        [InlineData("pnputil.exe", "/scan-devices", true)]
        [InlineData("ipconfig.exe", "/flushdns", false)]
        [InlineData("IPCONFIG.EXE", "/renew", false)]
        [InlineData("cmd.exe", "/c netsh winsock reset", false)]
        public void PermitidoAceitaSomenteOsComandosListados(string programa, string argumentos, bool esperado)
        {
            Assert.Equal(esperado, ComandoManutencao.Permitido(programa, argumentos));
        }
    }
}
