namespace DormeLia.ViewModels.Root
{
    /// <summary>
    /// One step of the home-screen timeline. The view model changes items in place, so every
    /// property raises PropertyChanged. Colours are hex strings such as "#6092BB"; Item is an
    /// icon-font glyph.
    /// </summary>
    public class TimelineItem : BaseViewModel
    {
        string _text;
        string _titleColor;
        string _textColor;
        string _item;
        string _itemColor;
        string _lineColor;

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public string TitleColor
        {
            get => _titleColor;
            set => SetProperty(ref _titleColor, value);
        }

        public string TextColor
        {
            get => _textColor;
            set => SetProperty(ref _textColor, value);
        }

        public string Item
        {
            get => _item;
            set => SetProperty(ref _item, value);
        }

        public string ItemColor
        {
            get => _itemColor;
            set => SetProperty(ref _itemColor, value);
        }

        public string LineColor
        {
            get => _lineColor;
            set => SetProperty(ref _lineColor, value);
        }
    }
}
