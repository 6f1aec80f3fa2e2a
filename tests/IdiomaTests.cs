using Xunit;

namespace SelviTec.Testes
{
    public class IdiomaTests
    {
        [Fact]
        public void Trivial() { Assert.True(true); }
    }
}
