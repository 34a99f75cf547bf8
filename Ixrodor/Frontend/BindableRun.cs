/*
 * A WPF Run whose text can be data-bound: each change to the BoundText dependency property is
 * copied into the Run's Text.
 */
using System.Windows;
using System.Windows.Documents;

namespace Ixrodor.Frontend
{
	public class BindableRun : Run
	{
		public string BoundText
		{
			get { return (string)GetValue(BoundTextProperty); }
			set { SetValue(BoundTextProperty, value); }
		}
		public static readonly DependencyProperty BoundTextProperty = DependencyProperty.Register(nameof(BoundText), typeof(string), typeof(BindableRun), new PropertyMetadata(onBoundTextChanged));

		/// <summary>
		/// Only BoundText changes reach Text; nothing here copies Text back.
		/// </summary>
		private static void onBoundTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Run)d).Text = (string)e.NewValue;
		}
	}
}
