// Stand-in for an outside HTML library: the model the Terms-of-Service dialog appends HTML to.
namespace foundation
{
    public class HtmlPresentationModel
    {
        public string ParsedHTML { get; set; }
    }
}
