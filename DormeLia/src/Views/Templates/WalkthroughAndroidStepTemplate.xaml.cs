/*
 * A walkthrough step page whose bindable properties (header, description, button texts and
 * colours, background image, second-button visibility) each copy their new value into a named
 * control from the page's XAML through a propertyChanged callback. Xamarin.Forms runs those
 * callbacks only when a value actually changes, so a default such as string.Empty or false is
 * never written to its control; until a property is set, the control keeps whatever the XAML gives
 * it. The private animation helpers grow and fade a view in, and reset the two labels to hidden.
 */
using LabelHtml.Forms.Plugin.Abstractions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views.Templates
{
    public partial class WalkthroughAndroidStepTemplate : ContentPage, IWalkthroughTemplate
    {
        /// <summary>
        /// A plain property, not bindable: changing it updates nothing on screen.
        /// </summary>
        public string Id { get; set; }

        public string Text
        {
            get { return (string)(GetValue(TextProperty)); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// The callback writes straight to DescriptionLabel, so the XAML-generated field must
        /// already exist, which holds once the constructor's InitializeComponent has run.
        /// </summary>
        public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(WalkthroughAndroidStepTemplate), string.Empty,
          BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
              ((WalkthroughAndroidStepTemplate)bindable).DescriptionLabel.Text = (string)newValue
              );

        public string Header
        {
            get { return (string)(GetValue(HeaderProperty)); }
            set { SetValue(HeaderProperty, value); }
        }

        public static BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(string), typeof(WalkthroughAndroidStepTemplate), string.Empty,
            BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
                ((WalkthroughAndroidStepTemplate)bindable).HeaderLabel.Text = (string)newValue
            );

        public string ButtonText
        {
            get { return (string)(GetValue(ButtonTextProperty)); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public static BindableProperty ButtonTextProperty = BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(WalkthroughAndroidStepTemplate), string.Empty,
            BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
                ((WalkthroughAndroidStepTemplate)bindable).PrimaryActionButton.Text = (string)newValue
            );

        public Color ButtonBackgroundColor
        {
            get { return (Color)(GetValue(ButtonBackgroundColorProperty)); }
            set { SetValue(ButtonBackgroundColorProperty, value); }
        }

        /// <summary>
        /// The default colour here is only the stored value; it is not pushed to
        /// PrimaryActionButton unless some other colour is set first and the property changes
        /// again.
        /// </summary>
        public static BindableProperty ButtonBackgroundColorProperty = BindableProperty.Create(nameof(ButtonBackgroundColor), typeof(Color), typeof(WalkthroughAndroidStepTemplate), Color.FromHex("#6092BB"),
            BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
                ((WalkthroughAndroidStepTemplate)bindable).PrimaryActionButton.BackgroundColor = (Color)newValue
            );

        public Color ButtonBackgroundColor2
        {
            get { return (Color)(GetValue(ButtonBackgroundColor2Property)); }
            set { SetValue(ButtonBackgroundColor2Property, value); }
        }

        /// <summary>
        /// Same pattern as the primary colour, but the target is SecondaryActionButton.
        /// </summary>
        public static BindableProperty ButtonBackgroundColor2Property = BindableProperty.Create(nameof(ButtonBackgroundColor2), typeof(Color), typeof(WalkthroughAndroidStepTemplate), Color.FromHex("#6092BB"),
           BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
               ((WalkthroughAndroidStepTemplate)bindable).SecondaryActionButton.BackgroundColor = (Color)newValue
           );

        public string StepBackgroundImage
        {
            get { return (string)(GetValue(StepBackgroundImageProperty)); }
            set { SetValue(StepBackgroundImageProperty, value); }
        }

        /// <summary>
        /// The string is assigned to img.Source via ImageSource's implicit conversion from string,
        /// so it may be a file name or a URI.
        /// </summary>
        public static BindableProperty StepBackgroundImageProperty = BindableProperty.Create(nameof(StepBackgroundImage), typeof(string), typeof(WalkthroughAndroidStepTemplate), string.Empty,
            BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
                ((WalkthroughAndroidStepTemplate)bindable).img.Source = (string)newValue
            );
        public bool SecondButton
        {
            get { return (bool)(GetValue(SecondButtonProperty)); }
            set { SetValue(SecondButtonProperty, value); }
        }

        /// <summary>
        /// Toggles SecondaryActionButton.IsVisible; with the default false and no change, the
        /// button's visibility is whatever the XAML declares.
        /// </summary>
        public static BindableProperty SecondButtonProperty = BindableProperty.Create(nameof(SecondButton), typeof(bool), typeof(WalkthroughAndroidStepTemplate), false,
            BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
                ((WalkthroughAndroidStepTemplate)bindable).SecondaryActionButton.IsVisible = (bool)newValue
            );

        public WalkthroughAndroidStepTemplate()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public async System.Threading.Tasks.Task AnimateIn()
        {
        }

        /// <summary>
        /// Scales the view to 1.5 over the whole duration while fading it to full opacity in half
        /// the duration (integer division, so 800 gives a 400 ms fade, and 1 gives 0). The awaited
        /// task ends once the fade's continuation has queued the scale back, not when that scale
        /// back finishes.
        /// </summary>
        private async System.Threading.Tasks.Task AnimateItem(View uiElement, uint duration)
        {
            await System.Threading.Tasks.Task.WhenAll(
                uiElement.ScaleTo(1.5, duration, Easing.CubicIn),
                uiElement.FadeTo(1, duration / 2, Easing.CubicInOut).ContinueWith((i) =>
                {
                    // ContinueWith may run off the UI thread, so the scale back to 1.0 is
                    // marshalled onto the main thread before touching the view.
                    Device.BeginInvokeOnMainThread(() => uiElement.ScaleTo(1.0, duration, Easing.CubicOut));
                }));
        }

        /// <summary>
        /// Zero opacity on both labels gives AnimateItem's FadeTo to 1 a hidden starting point.
        /// </summary>
        private void ResetAnimation()
        {
            this.HeaderLabel.Opacity = 0;
            this.DescriptionLabel.Opacity = 0;
        }
    }
}
