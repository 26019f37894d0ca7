/*
 * A plain holder for a single settable URL string, urlAvaliacao.
 */
namespace NotaReal
{
    public class LinkAvaliacao
    {
        public string urlAvaliacao { get; set; }
    }
}
