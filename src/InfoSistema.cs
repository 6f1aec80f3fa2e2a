using System.Windows.Media;

namespace SelviTec
{
    /// <summary>
    /// A title, value and detail row of the system lists. Ordem is the sort key (the working set
    /// in bytes for processes, 0 elsewhere); Icone is only filled for processes.
    /// </summary>
    internal sealed class InfoSistema
    {
        internal InfoSistema(string titulo, string valor, string detalhe, long ordem = 0)
        {
            Titulo = titulo;
            Valor = valor;
            Detalhe = detalhe;
            Ordem = ordem;
        }

        public string Titulo { get; private set; }
        public string Valor { get; private set; }
        public string Detalhe { get; private set; }
        internal long Ordem { get; private set; }
        public ImageSource Icone { get; set; }
    }
}
