/*
 * A localized text entry identified by a string key and a language.
 */
namespace DormeLia.Common.Interface
{
    public interface IAppString
    {
        string Id { get; set; }
        string Language { get; set; }
        string Text { get; set; }
    }
}
