/*
 * Base for the app's view models: it implements INotifyPropertyChanged and gives every derived
 * view model Title and IsBusy properties and an InfoCommand that opens the info page. SetProperty
 * stores a new value and raises PropertyChanged only when it differs from the old one under the
 * type's default equality comparer. OnPropertyChanged raises the event unconditionally, and the
 * derived classes' hand-written setters call it directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using DormeLia.Views;

namespace DormeLia.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public Command InfoCommand
        {
            get
            {
                // A fresh Command<string> on each read; its string parameter is ignored and the
                // info page is pushed onto the main page's navigation stack.
                return new Command<string>((x) =>
                {
                    OnInfoButtonTapped();
                });
            }
        }

        protected async void OnInfoButtonTapped()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new InfoPage());
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

#pragma warning disable SA1201 // Elements should appear in the correct order

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        /// <summary>
        /// Returns false and raises nothing when the values are equal. Otherwise it stores the
        /// value, runs onChanged and then raises the event, so onChanged runs before listeners hear
        /// of the change. CallerMemberName supplies the calling property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null dereference.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

#pragma warning restore SA1201 // Elements should appear in the correct order
    }
}
