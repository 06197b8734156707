using System.Windows;

namespace App.Attachments
{
	/// <summary>
	/// The history window: it hides instead of closing until the program exits.
	/// </summary>
	public sealed partial class StatusWindow : Window
	{
		private bool closeAllowed;

		public StatusWindow()
		{
			InitializeComponent();
		}

		internal void ShowAndActivate()
		{
			Show();
			if (WindowState == WindowState.Minimized)
				WindowState = WindowState.Normal;
			Activate();
		}

		internal void SetCloseAllowed(bool allowClose) => closeAllowed = allowClose;

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			if (closeAllowed)
				return;
			e.Cancel = true;
			Hide();
		}
	}
}
