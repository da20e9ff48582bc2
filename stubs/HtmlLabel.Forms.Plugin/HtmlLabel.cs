// Replacement for HtmlLabel.Forms.Plugin (not served for this framework): the one type the
// app's XAML uses, a label whose text is HTML.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    /// <summary>
    /// A Label that shows its Text as HTML.
    /// </summary>
    public class HtmlLabel : Label
    {
        public HtmlLabel()
        {
            TextType = TextType.Html;
        }
    }
}
