/*
 * Checks that Idioma.Texto translates in both directions, piece by piece across a " · " join, and
 * keeps the name after a greeting.
 */
using Xunit;

namespace SelviTec.Testes
{
    public class IdiomaTests
    {
        [Fact]
        public void TextoTraduzNosDoisSentidos()
        {
            // Ingles is static, so the finally resets it to keep later tests in Portuguese.
            try
            {
                Idioma.Ingles = true;
                Assert.Equal("Stop", Idioma.Texto("Parar"));
                Assert.Equal("Stop · Close", Idioma.Texto("Parar · Fechar"));
                Assert.Equal("Hello, Ana", Idioma.Texto("Olá, Ana"));
                Idioma.Ingles = false;
                Assert.Equal("Parar", Idioma.Texto("Stop"));
                Assert.Equal("Parar · Fechar", Idioma.Texto("Stop · Close"));
                Assert.Equal("Olá, Ana", Idioma.Texto("Hello, Ana"));
            }
            finally { Idioma.Ingles = false; }
        }
    }
}
