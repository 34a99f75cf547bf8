/*
 * Base class that raises PropertyChanged for a given property name; handlers are added and removed
 * while locked on the instance, and raising does nothing when none is attached.
 */
using System.ComponentModel;

namespace Ixrodor
{
	public abstract class NotifyPropertyChangedImpl : INotifyPropertyChanged
	{
		PropertyChangedEventHandler c;

		public event PropertyChangedEventHandler PropertyChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { c += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { c -= value; }
		}

		protected void OnPropertyChanged(string name)
		{
			if (c != null)
				c(this, new PropertyChangedEventArgs(name));
		}
	}
}
