/*
 * Contract for a walkthrough step with id, texts, button color, background image, and an awaitable
 * AnimateIn call.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DormeLia.Views.Templates
{
    public interface IWalkthroughTemplate
    {
        string Id { get; set; }

        string Text { get; set; }
        string Header { get; set; }
        string ButtonText { get; set; }

        Color ButtonBackgroundColor { get; set; }

        string StepBackgroundImage { get; set; }
       
        Task AnimateIn();
    }
}
