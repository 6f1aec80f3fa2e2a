/*
 * Exercises LimpezaArquivos on a throwaway tree. Analisar lists old files, Mover sends them to a
 * recovery folder, Restaurar brings them back and Excluir deletes them. Each test instance gets
 * its own GUID-named root under the system temp folder, created in the constructor and deleted
 * recursively in Dispose, so tests share no files.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SelviTec.Testes
{
    public class LimpezaArquivosTests : IDisposable
    {
        private readonly string raiz = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly LimpezaArquivos limpeza;

        public LimpezaArquivosTests()
        {
            Directory.CreateDirectory(Path.Combine(raiz, "Temp", "sub"));
            // The cleaner scans only raiz\Temp and moves files into raiz\Recuperacao, a sibling
            // that sits outside the scanned tree.
            limpeza = new LimpezaArquivos(new[] { Path.Combine(raiz, "Temp") }, Path.Combine(raiz, "Recuperacao"));
        }

        public void Dispose() { Directory.Delete(raiz, true); }

        /// <summary>
        /// Creates a file in the scanned folder and backdates its last write time by dias days,
        /// which is the age Analisar judges.
        /// </summary>
        private string Criar(string nome, int dias)
        {
            var caminho = Path.Combine(raiz, "Temp", nome);
            File.WriteAllText(caminho, "conteúdo");
            File.SetLastWriteTimeUtc(caminho, DateTime.UtcNow.AddDays(-dias));
            return caminho;
        }

        [Fact]
        public void ListaAntigosMoveParaRecuperacaoERestaura()
        {
            var velho = Criar(Path.Combine("sub", "velho.tmp"), 10);
            Criar("novo.tmp", 1);
            // With files aged 10 and 1 days, only the 10-day one inside sub is listed, so the scan
            // recurses and its age cutoff lies between those two.
            var itens = limpeza.Analisar(null);
            Assert.Equal(new[] { velho }, itens.Select(item => item.Nome));

            limpeza.Mover(itens[0]);
            Assert.False(File.Exists(velho));
            var recuperavel = limpeza.Recuperaveis().Single();
            Assert.Equal(velho, recuperavel.Nome);
            limpeza.Restaurar(recuperavel);
            Assert.True(File.Exists(velho));
            Assert.Empty(limpeza.Recuperaveis());

            // A file that reappeared at the original path is never overwritten.
            limpeza.Mover(limpeza.Analisar(null)[0]);
            // After a second move, a new file is written at the original path to set up the
            // conflict that Restaurar must refuse.
            File.WriteAllText(velho, "novo");
            Assert.Throws<InvalidOperationException>(() => limpeza.Restaurar(limpeza.Recuperaveis()[0]));
            Assert.Equal("novo", File.ReadAllText(velho));
            Assert.Single(limpeza.Recuperaveis());
        }

        [Fact]
        public void ExcluirRecusaArquivoAlteradoDepoisDaAnalise()
        {
            var alterado = Criar("alterado.tmp", 10);
            var intacto = Criar("intacto.tmp", 10);
            var itens = limpeza.Analisar(null);
            // The content grows, but the timestamp is put back to the same age, so Excluir's
            // refusal cannot rest on the write time alone.
            File.AppendAllText(alterado, "mais");
            File.SetLastWriteTimeUtc(alterado, DateTime.UtcNow.AddDays(-10));
            Assert.Throws<InvalidOperationException>(() => limpeza.Excluir(itens.Single(item => item.Nome == alterado)));
            Assert.True(File.Exists(alterado));
            limpeza.Excluir(itens.Single(item => item.Nome == intacto));
            Assert.False(File.Exists(intacto));
        }
    }
}
