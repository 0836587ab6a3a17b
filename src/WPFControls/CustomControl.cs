/*
 * Base user control whose close, back and finish button handlers each invoke a matching public
 * delegate field assigned by the host. A handler does nothing when its delegate is unset.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelroLor.WPFControls
{
	public class CustomControl : UserControl
	{
		public delegate void OnSuccess();
		public delegate void OnBack();
		public delegate void OnClose();

		public OnClose onClose;
		public OnBack onBack;
		public OnSuccess onSuccess;

		public virtual void InitializeUI() {}

		//Handlers for common features
		protected virtual void CloseForm(object sender, RoutedEventArgs e)
		{
			onClose?.Invoke();
		}

		protected virtual void OnButtonBack(object sender, RoutedEventArgs e)
		{
			onBack?.Invoke();
		}

		protected virtual void OnButtonFinish(object sender, RoutedEventArgs e)
		{
			onSuccess?.Invoke();
		}
	}
}
