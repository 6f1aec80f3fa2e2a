using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelviTec
{
    /// <summary>
    /// One old temporary file, or one file in the recovery area. Nome is the file's original path
    /// in both cases. No change notification: the list is refreshed by the caller.
    /// </summary>
    internal sealed class ArquivoLimpeza
    {
        public string Nome { get; private set; }
        public long Comprimento { get; private set; }
        public bool Selecionado { get; set; }
        internal bool Recuperacao { get; private set; }
        // Where the file is now, and its write time when it was listed.
        internal string Caminho;
        internal DateTime Data;

        internal ArquivoLimpeza(FileInfo arquivo, string nome, bool recuperacao)
        {
            Caminho = arquivo.FullName; Nome = nome; Comprimento = arquivo.Length; Data = arquivo.LastWriteTimeUtc; Recuperacao = recuperacao;
        }
    }

    /// <summary>
    /// A file moved to recovery is named by its original path escaped with Uri.EscapeDataString, so
    /// the name alone says where it goes back to.
    /// </summary>
    internal sealed class LimpezaArquivos
    {
        private const int Maximo = 2000;
        private readonly string[] pastas;
        private readonly string recuperacao;

        /// <summary>
        /// Null takes the account's and Windows' Temp folders, and a recovery folder under the
        /// account's local application data.
        /// </summary>
        internal LimpezaArquivos(string[] pastas, string recuperacao)
        {
            this.pastas = pastas ?? new[] { Path.GetTempPath(), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp") };
            this.recuperacao = recuperacao ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelviTec", "Recuperacao");
        }

        /// <summary>
        /// Files last written more than 7 days ago, subfolders included, up to 2000. A folder that
        /// can't be read is logged and skipped. log may be null.
        /// </summary>
        internal ArquivoLimpeza[] Analisar(Action<string> log)
        {
            var itens = new List<ArquivoLimpeza>();
            var limite = DateTime.UtcNow.AddDays(-7);
            var pendentes = new Stack<string>(pastas);
            while (pendentes.Count > 0 && itens.Count < Maximo)
            {
                string pasta = pendentes.Pop();
                try
                {
                    var diretorio = new DirectoryInfo(pasta);
                    foreach (var sub in diretorio.GetDirectories()) pendentes.Push(sub.FullName);
                    itens.AddRange(diretorio.GetFiles().Where(arquivo => arquivo.LastWriteTimeUtc < limite).Take(Maximo - itens.Count).Select(arquivo => new ArquivoLimpeza(arquivo, arquivo.FullName, false)));
                }
                catch (Exception erro)
                {
                    if (log != null) log("Pasta ignorada · " + pasta + " · " + erro.Message);
                }
            }
            return itens.ToArray();
        }

        internal ArquivoLimpeza[] Recuperaveis()
        {
            if (!Directory.Exists(recuperacao)) return new ArquivoLimpeza[0];
            return new DirectoryInfo(recuperacao).GetFiles().Select(arquivo => new ArquivoLimpeza(arquivo, Uri.UnescapeDataString(arquivo.Name), true)).ToArray();
        }

        internal void Mover(ArquivoLimpeza item)
        {
            Directory.CreateDirectory(recuperacao);
            File.Move(item.Caminho, Path.Combine(recuperacao, Uri.EscapeDataString(item.Nome)));
        }

        internal void Restaurar(ArquivoLimpeza item)
        {
            if (File.Exists(item.Nome)) throw new InvalidOperationException("Já existe um arquivo no caminho original. Nada foi substituído.");
            Directory.CreateDirectory(Path.GetDirectoryName(item.Nome));
            File.Move(item.Caminho, item.Nome);
        }

        internal void Excluir(ArquivoLimpeza item)
        {
            var arquivo = new FileInfo(item.Caminho);
            if (!arquivo.Exists || arquivo.Length != item.Comprimento || arquivo.LastWriteTimeUtc != item.Data)
                throw new InvalidOperationException("O arquivo mudou desde a análise e foi preservado.");
            arquivo.Delete();
        }
    }
}
