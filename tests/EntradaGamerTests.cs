/*
 * Tests EntradaGamer, which writes a gamer set of input values through IEntradaWindows. It keeps
 * the originals in RegistroEntrada under HKCU\Software\SelviTec\Entrada until Restaurar puts them
 * back. The fake holds the values as an array and can drop one written value, so a failed write
 * can be tested. The tests also fix the exact ParaJogos output and the length and range checks in
 * Validar.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

namespace SelviTec.Testes
{
    public class EntradaGamerTests
    {
        /// <summary>
        /// Starting values of the fake, eleven entries; the tests compare whole arrays against
        /// them.
        /// </summary>
        static readonly uint[] Originais = { 6, 10, 1, 10, 1, 20, 0x7F, 1000, 1000, 500, 0 };

        /// <summary>
        /// Windows as an array. With PerderRepeticao set, a write keeps everything except the
        /// repeat speed [5], like a setting Windows did not take.
        /// </summary>
        sealed class WindowsFalso : IEntradaWindows
        {
            internal uint[] Atuais = (uint[])Originais.Clone();
            internal bool PerderRepeticao;
            public uint[] Ler() { return (uint[])Atuais.Clone(); }
            /// <summary>
            /// The array is cloned on every read and write, so callers never share storage with the
            /// fake.
            /// </summary>
            public void Gravar(uint[] valores) { var repeticao = Atuais[5]; Atuais = (uint[])valores.Clone(); if (PerderRepeticao) Atuais[5] = repeticao; }
        }

        static void Limpar() { Registry.CurrentUser.DeleteSubKeyTree(@"Software\SelviTec\Entrada", false); }

        /// <summary>
        /// Runs a test with a fresh fake, registry record and log, and clears the record key before
        /// and after it.
        /// </summary>
        static void ComChave(Action<WindowsFalso, RegistroEntrada, EntradaGamer, List<string>> teste)
        {
            Limpar();
            try
            {
                var windows = new WindowsFalso();
                var registro = new RegistroEntrada();
                teste(windows, registro, new EntradaGamer(windows, registro), new List<string>());
            }
            finally { Limpar(); }
        }

        [Fact]
        public void AplicarDuasVezesERestaurarVoltaAoOriginal()
        {
            ComChave((windows, registro, gamer, log) =>
            {
                var jogos = EntradaGamer.ParaJogos(windows.Ler(), false);
                gamer.Aplicar(jogos, log.Add);
                Assert.Equal(jogos, windows.Atuais);
                var segunda = (uint[])jogos.Clone();
                segunda[3] = 15;
                gamer.Aplicar(segunda, log.Add);
                // After two changes the record holds three sets. Original is the set from before
                // the first change, Esperado is the last one written, and Antes is the set that
                // last write replaced.
                var copia = registro.Ler();
                Assert.Equal(Originais, copia.Original);
                Assert.Equal(segunda, copia.Esperado);
                Assert.Equal(jogos, copia.Antes);
                Assert.False(copia.Pendente);
                Assert.True(gamer.Restaurar(log.Add));
                Assert.Equal(Originais, windows.Atuais);
                Assert.Null(registro.Ler());
                Assert.False(gamer.Restaurar(log.Add));
            });
        }

        [Fact]
        public void EscritaNaoMantidaFalhaEDeixaCopia()
        {
            ComChave((windows, registro, gamer, log) =>
            {
                windows.PerderRepeticao = true;
                Assert.Throws<InvalidOperationException>(() => gamer.Aplicar(EntradaGamer.ParaJogos(windows.Ler(), false), log.Add));
                // The failed write leaves the record marked pending, so Restaurar can still return
                // to the originals once the fake accepts writes again.
                Assert.True(registro.Ler().Pendente);
                windows.PerderRepeticao = false;
                Assert.True(gamer.Restaurar(log.Add));
                Assert.Equal(Originais, windows.Atuais);
                Assert.Null(registro.Ler());
            });
        }

        [Fact]
        public void ParaJogosPreservaFiltroSomenteQuandoPedido()
        {
            var atuais = (uint[])Originais.Clone();
            // From the starting values, ParaJogos sets [2] and [4] to 0, [5] to 31 and [6] to
            // 0x7E. Passing true keeps [6] as it was, and the input array is never modified.
            Assert.Equal(new uint[] { 6, 10, 0, 10, 0, 31, 0x7E, 1000, 1000, 500, 0 }, EntradaGamer.ParaJogos(atuais, false));
            Assert.Equal(0x7Fu, EntradaGamer.ParaJogos(atuais, true)[6]);
            Assert.Equal(Originais, atuais);
        }

        [Fact]
        public void ValidarRecusaTamanhoEValorForaDosLimites()
        {
            EntradaGamer.Validar(Originais);
            // An array of ten entries is refused, and so is a value of 21 at [3].
            Assert.Throws<InvalidOperationException>(() => EntradaGamer.Validar(new uint[10]));
            var foraDoLimite = (uint[])Originais.Clone();
            foraDoLimite[3] = 21;
            Assert.Throws<InvalidOperationException>(() => EntradaGamer.Validar(foraDoLimite));
        }
    }
}
