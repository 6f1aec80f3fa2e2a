/*
 * Checks Licenca.Validar against serials built here from a JSON payload and an RSA signature. The
 * signatures come from freshly generated 2048-bit keys, and Validar is given either one of their
 * public halves or the public key embedded in the assembly.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace SelviTec.Testes
{
    public class LicencaTests
    {
        /// <summary>
        /// Builds a serial as the Base64 of the UTF-8 JSON, a dot, then the Base64 of an RSA
        /// SHA-256 signature over those same bytes; Validar only ever receives the public half, as
        /// XML.
        /// </summary>
        static string Serial(RSACryptoServiceProvider chave, string json)
        {
            var dados = Encoding.UTF8.GetBytes(json);
            return Convert.ToBase64String(dados) + "." + Convert.ToBase64String(chave.SignData(dados, CryptoConfig.MapNameToOID("SHA256")));
        }

        [Fact]
        public void ValidarAceitaSomenteSerialAssinadoParaOHyper()
        {
            using (var chave = new RSACryptoServiceProvider(2048))
            using (var outra = new RSACryptoServiceProvider(2048))
            {
                var publica = chave.ToXmlString(false);
                Assert.Equal("Ana Souza", Licenca.Validar(Serial(chave, "{\"nome\":\"Ana Souza\",\"produto\":\"Hyper\",\"id\":\"7\"}"), publica).nome);
                // Same payload shape, but signed by a different key than the one passed to
                // Validar, so only the signature check can reject it.
                Assert.Throws<InvalidOperationException>(() => Licenca.Validar(Serial(outra, "{\"nome\":\"Ana\",\"produto\":\"Hyper\",\"id\":\"7\"}"), publica));
                // Correctly signed, yet refused because produto is not "Hyper".
                Assert.Throws<InvalidOperationException>(() => Licenca.Validar(Serial(chave, "{\"nome\":\"Ana\",\"produto\":\"Outro\",\"id\":\"7\"}"), publica));
                // A name made only of spaces is refused even with a valid signature.
                Assert.Throws<InvalidOperationException>(() => Licenca.Validar(Serial(chave, "{\"nome\":\"  \",\"produto\":\"Hyper\",\"id\":\"7\"}"), publica));
            }
        }

        [Fact]
        public void ChaveEmbutidaCarregaERecusaSerialDeOutraChave()
        {
            string embutida;
            using (var recurso = typeof(Licenca).Assembly.GetManifestResourceStream("Hyper.LicencaPublica.xml"))
            using (var leitura = new StreamReader(recurso)) embutida = leitura.ReadToEnd();
            using (var chave = new RSACryptoServiceProvider(2048))
            {
                // A key generated at run time cannot match the embedded public key, and the exact
                // message shows the refusal came from the signature check.
                var erro = Assert.Throws<InvalidOperationException>(() => Licenca.Validar(Serial(chave, "{\"nome\":\"Ana\",\"produto\":\"Hyper\",\"id\":\"7\"}"), embutida));
                Assert.Equal("Assinatura da licença inválida.", erro.Message);
            }
        }
    }
}
