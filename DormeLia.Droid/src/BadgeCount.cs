/*
 * Registers this Android badge implementation with the Xamarin.Forms dependency service; setting
 * and clearing the badge both do nothing here.
 */
using DormeLia.DependancyInterfaces;
using DormeLia.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(BadgeCount))]

namespace DormeLia.Droid
{
    public class BadgeCount: IBadgeCount
    {
        public void ClearBadge()
        {
           
        }

        public void SetBadge(int badgeNumber, string title = null)
        {
            
        }
    }

}
