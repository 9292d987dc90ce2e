/*
 * Wraps a check box whose content serves as the prompt, with a required-field marker. On the
 * Checked event it asks the FieldChanged callback whether the field is satisfied and sets the
 * marker to half opacity when it is.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

// The User Control item template is documented at http://go.microsoft.com/fwlink/?LinkId=234236

namespace UserControls
{
	public sealed partial class CheckboxControl : UserControl
	{
		public Func<bool> FieldChanged;


		public CheckboxControl()
		{
			this.InitializeComponent();
		}

		public string Prompt
		{
			get
			{
				return TheCheckbox.Content.ToString();
			}
			set
			{
				TheCheckbox.Content = value;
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

		public bool IsChecked
		{
			get
			{
				// The check box reports a nullable bool, and the indeterminate null state is
				// returned as false.
				bool? checkStatus = TheCheckbox.IsChecked;

				if (checkStatus == null)
					return false;

				return checkStatus.Value;
			}
			set
			{
				TheCheckbox.IsChecked = value;
			}
		}

		private void TheCheckbox_Checked(object sender, RoutedEventArgs e)
		{
			if (FieldChanged != null)
			{
				// The callback's result goes straight into RequiredDone: true sets the marker to
				// 0.5 opacity, false to 1.0.
				bool ok = FieldChanged();

				this.RequiredDone = ok;
			}
		}
	}
}
