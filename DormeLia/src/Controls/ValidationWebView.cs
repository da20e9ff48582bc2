namespace DormeLia.Controls
{
    /// <summary>
    /// The web view of the validation page; it talks to its page like HybridWebView.
    /// </summary>
    public class ValidationWebView : HybridWebView
    {
    }
}
