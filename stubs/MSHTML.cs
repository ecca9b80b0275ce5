// Stands in for the MSHTML interop types (namespace MSHTML) of the Internet Explorer engine that hosts
// the WPF WebBrowser's documents; no registry here serves that interop assembly, and the host engine
// itself exists only on Windows. Only the members BeldeBex (WindowFreeFormatManual) calls: a
// document's getElementById and an element's scrollIntoView. These are plain interfaces: the COM document
// a Windows WebBrowser holds does not implement them, so the cast of web.Document to HTMLDocument fails
// until the real interop assembly replaces this file.
namespace MSHTML
{
    /// <summary>An HTML element of a loaded document.</summary>
    public interface IHTMLElement
    {
        /// <summary>Scrolls the element into view; true aligns it with the top of the view.</summary>
        void scrollIntoView(object varargStart);
    }

    /// <summary>A loaded HTML document.</summary>
    public interface HTMLDocument
    {
        /// <summary>The element with the given id, or null when the document has none.</summary>
        IHTMLElement getElementById(string v);
    }
}
