/*
 * Each model setter calls SetProperty, which stores a value only when the type's default equality
 * finds it different, then raises PropertyChanged under the calling property's name.
 */
namespace ContentInstallerClient.Model
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Tells bound views when a property of a model object changes.
	/// </summary>
	public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (!EqualityComparer<T>.Default.Equals(field, value))
			{
				field = value;
				this.RaisePropertyChanged(propertyName);
			}
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			// Copying the handler first keeps a concurrent unsubscribe from leaving a null
			// delegate between the check and the call.
			var handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
