/*
 * Holds no state or behavior beyond what BaseViewModel provides.
 */
using DormeLia.Resx;

namespace DormeLia.ViewModels
{
    public class VerificationFailedViewModel : BaseViewModel
    {
        public VerificationFailedViewModel()
        {
        }
    }
}
