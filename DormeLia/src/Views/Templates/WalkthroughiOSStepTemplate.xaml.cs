/*
 * A walkthrough step page whose bindable properties push each new value straight into a named
 * child control from the XAML: Text to DescriptionLabel, Header to HeaderLabel, ButtonText and
 * ButtonBackgroundColor to PrimaryActionButton, and StepBackgroundImage to img. A change callback
 * runs only when the new value differs from the old one, so the defaults (empty strings and
 * #6092BB) are never copied across. Until a binding sets another value, the children show what the
 * XAML gives them. AnimateIn finishes at once.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views.Templates
{
    /// <summary>
    /// One step of the iOS walkthrough: image, header, HTML text and the next button; the skip
    /// button shows while the view model's ShowSkip is set.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalkthroughiOSStepTemplate : ContentPage, IWalkthroughTemplate
    {
        /// <summary>
        /// A plain property; the page reads it to tell which step is shown.
        /// </summary>
        public string Id { get; set; }

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(WalkthroughiOSStepTemplate), string.Empty,
            propertyChanged: (bindable, oldValue, newValue) => ((WalkthroughiOSStepTemplate)bindable).DescriptionLabel.Text = (string)newValue);

        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(string), typeof(WalkthroughiOSStepTemplate), string.Empty,
            propertyChanged: (bindable, oldValue, newValue) => ((WalkthroughiOSStepTemplate)bindable).HeaderLabel.Text = (string)newValue);

        public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(WalkthroughiOSStepTemplate), string.Empty,
            propertyChanged: (bindable, oldValue, newValue) => ((WalkthroughiOSStepTemplate)bindable).PrimaryActionButton.Text = (string)newValue);

        public static readonly BindableProperty ButtonBackgroundColorProperty = BindableProperty.Create(nameof(ButtonBackgroundColor), typeof(Color), typeof(WalkthroughiOSStepTemplate), Color.FromHex("#6092BB"),
            propertyChanged: (bindable, oldValue, newValue) => ((WalkthroughiOSStepTemplate)bindable).PrimaryActionButton.BackgroundColor = (Color)newValue);

        /// <summary>
        /// Xamarin.Forms' implicit conversion turns the string into an ImageSource: an absolute,
        /// non-file URI becomes a remote image and anything else is taken as a file name.
        /// </summary>
        public static readonly BindableProperty StepBackgroundImageProperty = BindableProperty.Create(nameof(StepBackgroundImage), typeof(string), typeof(WalkthroughiOSStepTemplate), string.Empty,
            propertyChanged: (bindable, oldValue, newValue) => ((WalkthroughiOSStepTemplate)bindable).img.Source = (string)newValue);

        /// <summary>
        /// Bound TwoWay by the walkthrough page; shown as HTML.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public Color ButtonBackgroundColor
        {
            get { return (Color)GetValue(ButtonBackgroundColorProperty); }
            set { SetValue(ButtonBackgroundColorProperty, value); }
        }

        public string StepBackgroundImage
        {
            get { return (string)GetValue(StepBackgroundImageProperty); }
            set { SetValue(StepBackgroundImageProperty, value); }
        }

        public WalkthroughiOSStepTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Completes immediately without animating, so a caller that awaits it before showing the
        /// step moves on at once.
        /// </summary>
        public Task AnimateIn()
        {
            return Task.CompletedTask;
        }
    }
}
