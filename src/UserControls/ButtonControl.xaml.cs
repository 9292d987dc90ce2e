/*
 * Wraps a button with an optional prompt label and a required-field marker. A click first runs the
 * caller's OnClick handler, then asks the FieldChanged callback whether the field is now satisfied
 * and sets the marker to half opacity when it returns true.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

// The User Control item template is documented at http://go.microsoft.com/fwlink/?LinkId=234236


namespace UserControls
{
	public sealed partial class ButtonControl : UserControl
	{
		public RoutedEventHandler OnClick = null;
		public Func<bool> FieldChanged = null;


		public ButtonControl()
		{
			this.InitializeComponent();
		}

		public string Prompt
		{
			get
			{
				return this.PromptControl.Text;
			}
			set
			{
				this.PromptControl.Text = value;

				// A null or empty prompt collapses the label so it takes no layout space.
				this.PromptControl.Visibility = String.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		public bool Required
		{
			get
			{
				return false;
			}
			set
			{
				this.RequiredMarker.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public bool RequiredDone
		{
			get
			{
				return false;
			}
			set
			{
				this.RequiredMarker.Opacity = value ? 0.5 : 1.0;
			}
		}

		public string Text
		{
			get
			{
				return TheButton.Content.ToString();
			}
			set
			{
				TheButton.Content = value;
			}
		}

		private void TheButton_Click(object sender, RoutedEventArgs e)
		{
			if (OnClick != null)
			{
				OnClick(sender, e);
			};

			// With no FieldChanged callback, the marker's opacity is left as it is.
			if (FieldChanged != null)
			{
				bool ok = FieldChanged();

				this.RequiredDone = ok;
			}
		}
	}
}
