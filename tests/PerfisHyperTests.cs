/*
 * Checks PerfisHyper.Ler, which parses a saved profile JSON against a list of known adjustment
 * titles and returns each title's boolean, rejecting anything outside that shape.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Xunit;

namespace SelviTec.Testes
{
    public class PerfisHyperTests
    {
        /// <summary>
        /// Passed to Ler as the only titles a profile may contain.
        /// </summary>
        static readonly string[] Titulos = { "Transparência", "Modo de Jogo" };

        [Fact]
        public void LerAceitaPerfilSalvo()
        {
            // The same shape SalvarPerfil writes.
            var json = new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                {"Formato", "HyperPerfil1"}, {"Nome", "PC Fast"}, {"Ajustes", new Dictionary<string, bool> { {"Transparência", false}, {"Modo de Jogo", true} }}
            });
            // The result is keyed by title, and each value mirrors the boolean saved in Ajustes.
            var valores = PerfisHyper.Ler(json, Titulos);
            Assert.False(valores["Transparência"]);
            Assert.True(valores["Modo de Jogo"]);
        }

        /// <summary>
        /// Each case fails for its own reason: a title absent from Titulos, a value given as the
        /// string "true" instead of a JSON boolean, and a Formato other than HyperPerfil1.
        /// </summary>
        [Theory]
        [InlineData("{\"Formato\":\"HyperPerfil1\",\"Ajustes\":{\"Desconhecido\":true}}")]
        [InlineData("{\"Formato\":\"HyperPerfil1\",\"Ajustes\":{\"Modo de Jogo\":\"true\"}}")]
        [InlineData("{\"Formato\":\"OutroPerfil\",\"Ajustes\":{\"Modo de Jogo\":true}}")]
        public void LerRecusaTituloValorOuFormatoInvalido(string json)
        {
            Assert.Throws<InvalidOperationException>(() => PerfisHyper.Ler(json, Titulos));
        }
    }
}
