/*
 * Moves the user on from the permission screen once SubmitCommand runs OnClick. On iOS with
 * precise location set, it opens NoPreciseLocationiOSPage and saves nothing. In every other case
 * it clears InstructionFinished, saves the user through DbHandler, and then opens the iOS or
 * Android walkthrough. Setting MainPage each time replaces the whole navigation stack.
 */
using System;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using DormeLia.Views;
using DormeLia.BLL_Track;
using DormeLia.Resx;
using DormeLia.Common;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms.Xaml;
using DormeLia.Helpers;
using Rg.Plugins.Popup.Pages;
using DormeLia.Common.Model;
using DormeLia.Common.Interface;
using DormeLia.BLL_APIServices;
using Rg.Plugins.Popup.Services;

namespace DormeLia.ViewModels
{
    /// <summary>
    /// PermissionViewModel
    /// </summary>
    public class PermissionViewModel : BaseViewModel
    {
        /// <summary>
        /// Fixed when the object is built; it picks the iOS branch in OnClick.
        /// </summary>
        private bool _preciseLocation;

        /// <summary>
        /// SubmitCommand
        /// </summary>
        public Command SubmitCommand { get; protected set; }

        public PermissionViewModel(bool preciseLocation)
        {
            this.SubmitCommand = new Command(OnClick);
            _preciseLocation = preciseLocation;
        }

        /// <summary>
        /// OnClick
        /// </summary>
        public async void OnClick(object obj)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (_preciseLocation)
                {
                    Application.Current.MainPage = new NavigationPage(new NoPreciseLocationiOSPage());
                }
                else
                {
                    // The save is awaited before the page changes, so the walkthrough starts from
                    // a stored state with InstructionFinished false.
                    Login.AppUser.InstructionFinished = false;
                    await DbHandler.AddUpdateUser(Login.AppUser);
                    Application.Current.MainPage = new NavigationPage(new WalkthroughiOSPage());
                }
            }
            else
            {
                Login.AppUser.InstructionFinished = false;
                await DbHandler.AddUpdateUser(Login.AppUser);

                // The Android walkthrough is always given false here.
                Application.Current.MainPage = new NavigationPage(new WalkthroughAndroidPage(false));
            }
        }
    }
}
