/*
 * Contract to set a badge number, with an optional title, or to clear it.
 */
namespace DormeLia.DependancyInterfaces
{
    public interface IBadgeCount
    {
        void ClearBadge();
        void SetBadge(int badgeNumber, string title = null);
    }
}
