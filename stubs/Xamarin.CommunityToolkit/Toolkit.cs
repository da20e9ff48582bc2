// Replacement for Xamarin.CommunityToolkit (not served for this framework): only the members
// the app calls. The XAML reaches the behaviors through the toolkit's xmlns and the converter
// through its clr-namespace, so both are declared as the toolkit declares them.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Converters")]

namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>
    /// Start-up hook; the toolkit needs nothing set up here, the call only keeps the assembly
    /// referenced.
    /// </summary>
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    // The app imports this namespace without using a member of it.
    internal static class NamespaceHolder
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    // The app imports this namespace without using a member of it.
    internal static class NamespaceHolder
    {
    }
}

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>
    /// Enum value to its number and back, e.g. for a Picker's SelectedIndex.
    /// </summary>
    public class EnumToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Enum))
                throw new ArgumentException("Value should be an enum", nameof(value));
            return System.Convert.ToInt32(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int number) || !targetType.IsEnum)
                throw new ArgumentException("Value should be an int and the target an enum", nameof(value));
            return Enum.ToObject(targetType, number);
        }
    }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    [Flags]
    public enum TextDecorationFlags
    {
        None = 0,
        Trim = 1
    }

    [Flags]
    public enum ValidationFlags
    {
        None = 0,
        ValidateOnUnfocusing = 1
    }

    /// <summary>
    /// Checks an entry's text as an e-mail address, sets IsNotValid and shows InvalidStyle while
    /// it is not valid. With ValidateOnUnfocusing the check runs when the entry loses focus.
    /// </summary>
    public class EmailValidationBehavior : Behavior<Entry>
    {
        static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static readonly BindableProperty IsNotValidProperty =
            BindableProperty.Create(nameof(IsNotValid), typeof(bool), typeof(EmailValidationBehavior), false, BindingMode.OneWayToSource);

        public static readonly BindableProperty InvalidStyleProperty =
            BindableProperty.Create(nameof(InvalidStyle), typeof(Style), typeof(EmailValidationBehavior));

        public static readonly BindableProperty FlagsProperty =
            BindableProperty.Create(nameof(Flags), typeof(ValidationFlags), typeof(EmailValidationBehavior), ValidationFlags.None);

        public static readonly BindableProperty DecorationFlagsProperty =
            BindableProperty.Create(nameof(DecorationFlags), typeof(TextDecorationFlags), typeof(EmailValidationBehavior), TextDecorationFlags.None);

        Entry _entry;
        Style _validStyle;

        public bool IsNotValid
        {
            get => (bool)GetValue(IsNotValidProperty);
            set => SetValue(IsNotValidProperty, value);
        }

        public Style InvalidStyle
        {
            get => (Style)GetValue(InvalidStyleProperty);
            set => SetValue(InvalidStyleProperty, value);
        }

        public ValidationFlags Flags
        {
            get => (ValidationFlags)GetValue(FlagsProperty);
            set => SetValue(FlagsProperty, value);
        }

        public TextDecorationFlags DecorationFlags
        {
            get => (TextDecorationFlags)GetValue(DecorationFlagsProperty);
            set => SetValue(DecorationFlagsProperty, value);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            _entry = bindable;
            _validStyle = bindable.Style;
            // The behavior takes the entry's binding context, so IsNotValid reaches the page's
            // view model.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnEntryBindingContextChanged;
            bindable.Unfocused += OnEntryUnfocused;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.BindingContextChanged -= OnEntryBindingContextChanged;
            bindable.Unfocused -= OnEntryUnfocused;
            _entry = null;
            base.OnDetachingFrom(bindable);
        }

        void OnEntryBindingContextChanged(object sender, EventArgs e) => BindingContext = _entry.BindingContext;

        void OnEntryUnfocused(object sender, FocusEventArgs e)
        {
            if (Flags.HasFlag(ValidationFlags.ValidateOnUnfocusing))
                Validate();
        }

        /// <summary>
        /// Checks the entry's current text now.
        /// </summary>
        public void Validate()
        {
            var text = _entry?.Text ?? string.Empty;
            if (DecorationFlags.HasFlag(TextDecorationFlags.Trim))
                text = text.Trim();
            IsNotValid = !EmailPattern.IsMatch(text);
            if (_entry != null)
                _entry.Style = IsNotValid && InvalidStyle != null ? InvalidStyle : _validStyle;
        }
    }

    /// <summary>
    /// Attached to an entry: when the entry is completed, focus moves to NextElement.
    /// </summary>
    public static class SetFocusOnEntryCompletedBehavior
    {
        public static readonly BindableProperty NextElementProperty =
            BindableProperty.CreateAttached("NextElement", typeof(VisualElement), typeof(SetFocusOnEntryCompletedBehavior), null,
                propertyChanged: OnNextElementChanged);

        public static VisualElement GetNextElement(BindableObject view) => (VisualElement)view.GetValue(NextElementProperty);

        public static void SetNextElement(BindableObject view, VisualElement value) => view.SetValue(NextElementProperty, value);

        static void OnNextElementChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Entry entry))
                return;
            entry.Completed -= OnCompleted;
            if (newValue != null)
                entry.Completed += OnCompleted;
        }

        static void OnCompleted(object sender, EventArgs e) => GetNextElement((BindableObject)sender)?.Focus();
    }
}
