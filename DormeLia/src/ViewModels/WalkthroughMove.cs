/*
 * Three walkthrough move choices: stay, moveNext or moveSpecific.
 */
namespace DormeLia.ViewModels
{
    public enum WalkthroughMove
    {
        stay,
        moveNext,
        moveSpecific
    }
}
