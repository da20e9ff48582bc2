using Xamarin.Forms;

namespace DormeLia.Controls
{
    /// <summary>
    /// A web view that can show a PDF document; IsPdf tells the renderer to open Uri in a PDF
    /// viewer instead of loading it as a page.
    /// </summary>
    public class PdfWebView : HybridWebView
    {
        public static readonly BindableProperty IsPdfProperty = BindableProperty.Create(
            nameof(IsPdf), typeof(bool), typeof(PdfWebView), false);

        public bool IsPdf
        {
            get { return (bool)GetValue(IsPdfProperty); }
            set { SetValue(IsPdfProperty, value); }
        }
    }
}
