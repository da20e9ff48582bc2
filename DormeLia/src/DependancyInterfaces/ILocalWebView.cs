/*
 * Contract that returns HTML as a string for a given file argument.
 */
namespace DormeLia.DependancyInterfaces
{
    public interface ILocalWebView
    {
        string GetHtml(string file);
    }
}
