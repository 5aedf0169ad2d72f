/*
 * Base class that raises PropertyChanged from a Set helper, which stores a value only when it
 * differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DaldeNor
{
	public abstract class NotifyPropertyChanged : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyOfPropertyChange(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public virtual bool Set<T>(ref T oldValue, T newValue, [CallerMemberName] string propertyName = null)
		{
			// Static object.Equals handles nulls, so null replacing null counts as unchanged and
			// raises nothing.
			if (Equals(oldValue, newValue))
			{
				return false;
			}

			oldValue = newValue;

			if (propertyName != null)
			{
				NotifyOfPropertyChange(propertyName);
			}

			return true;
		}
	}
}
