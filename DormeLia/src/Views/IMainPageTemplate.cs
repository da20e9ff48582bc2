/*
 * Contract for a main-page item exposing frame id, header, text, description header, detail image,
 * glyph icon, and frame and detail colors, each with a getter and setter.
 */
using Xamarin.Forms;

namespace DormeLia.Views
{
    public interface IMainPageTemplate
    {
        string FrameId { get; set; }
        string Text { get; set; }
        string Header { get; set; }
        string DetailImage { get; set; }
        Color BackgroundColorFrame { get; set; }
        Color ForegroundColorDetail { get; set; }
        string DescriptionHeader { get; set; }
        string GlyphiconIcon { get; set; }
    }
}
