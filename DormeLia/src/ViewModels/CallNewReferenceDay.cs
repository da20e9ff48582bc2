/*
 * Three named cases: App, Validation and ValidationError.
 */
namespace DormeLia.ViewModels
{
    public enum CallNewReferenceDay
    {
        App,
        Validation,
        ValidationError
    }
}
