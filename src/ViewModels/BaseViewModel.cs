/*
 * Base for view models that raise PropertyChanged through SetProperty, which stores a new value
 * and notifies only when it differs. It also exposes a data store taken from DependencyService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Launcher.Models;
using Launcher.Services;
using Xamarin.Forms;

namespace Launcher.ViewModels
{
	public class BaseViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Resolved again on every access rather than cached.
		/// </summary>
		public IDataStore<Item> DataStore => DependencyService.Get<IDataStore<Item>> ();

		private bool isBusy = false;
		public bool IsBusy
		{
			get { return isBusy; }
			set { SetProperty (ref isBusy, value); }
		}

		string title = string.Empty;
		public string Title
		{
			get { return title; }
			set { SetProperty (ref title, value); }
		}

		/// <summary>
		/// Setting Title from "" to "Home" stores it, runs onChanged, raises
		/// PropertyChanged("Title") via CallerMemberName and returns true. Setting "Home" again
		/// returns false and raises nothing.
		/// </summary>
		protected bool SetProperty<T> (ref T backingStore, T value,
			[CallerMemberName]string propertyName = "",
			Action onChanged = null)
		{
			if (EqualityComparer<T>.Default.Equals (backingStore, value))
				return false;

			backingStore = value;
			onChanged?.Invoke ();
			OnPropertyChanged (propertyName);
			return true;
		}

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged ([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
		}

		#endregion INotifyPropertyChanged
	}
}
