using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DormeLia.ViewModels.Root
{
    /// <summary>
    /// One step of the home-screen timeline. The view model changes items in place, so every
    /// property raises PropertyChanged. Colours are hex strings such as "#6092BB"; Item is an
    /// icon-font glyph.
    /// </summary>
    public class TimelineItem : INotifyPropertyChanged
    {
        string _title;
        string _text;
        string _titleColor;
        string _textColor;
        string _item;
        string _itemColor;
        string _lineColor;

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public string Text
        {
            get => _text;
            set => Set(ref _text, value);
        }

        public string TitleColor
        {
            get => _titleColor;
            set => Set(ref _titleColor, value);
        }

        public string TextColor
        {
            get => _textColor;
            set => Set(ref _textColor, value);
        }

        public string Item
        {
            get => _item;
            set => Set(ref _item, value);
        }

        public string ItemColor
        {
            get => _itemColor;
            set => Set(ref _itemColor, value);
        }

        public string LineColor
        {
            get => _lineColor;
            set => Set(ref _lineColor, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void Set(ref string field, string value, [CallerMemberName] string propertyName = "")
        {
            if (field == value)
                return;

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
