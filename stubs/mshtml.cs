// A stand-in for the Windows MSHTML interop (Internet Explorer's document), used where it is not installed.
// It holds only what Translation reads: a document's body and that body's text.
namespace mshtml
{
    public class HTMLDocument
    {
        public HTMLBody body { get; set; }
    }

    public class HTMLBody
    {
        public string outerText { get; set; }
    }
}
