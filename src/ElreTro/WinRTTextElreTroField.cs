using System;
using System.Collections.Generic;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

using UserControls;

namespace ElreTro
{
	/// <summary>
	/// A text field
	/// </summary>
	public class WinRTTextElreTroField : TextElreTroField, WinRTElreTroField
	{
		/// <summary>
		/// The page
		/// </summary>
		protected Page CurrentPage;
        /// <summary>
        /// Our UI layout
        /// </summary>
        protected SingleLineTextControl m_Layout;
        /// <summary>
        /// Shared by every text field and looked up once; it stays null if the resource is missing.
        /// </summary>
        private static DataTemplate TheDataTemplate;

		/// <summary>
		/// Creates a text field
		/// </summary>
		public WinRTTextElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired,
			string sDefaultValue, int iMaxLength) : base(iTemplateId, iId, sPrompt, isRequired, sDefaultValue, iMaxLength)
		{
		}

		/// <summary>
		/// Frees resources on destruction
		/// </summary>
		~WinRTTextElreTroField()
		{
			if ( m_Layout != null )
				m_Layout.FieldChanged -= FieldChanged;
		}

		/// <summary>
		/// Inherited to set the text to the current value
		/// </summary>
		public override void setValueToDefault()
		{
			// Without a control there is nothing to show the default in, so it is skipped until
			// getView builds one; getView calls this again afterwards.
			if ( m_Layout == null )
				return;

			base.setValueToDefault();
		}

		/// <summary>
		/// Reset
		/// </summary>
		public override void reset()
		{
			base.reset();

			// Runs after the base reset so the control is pulled from its panel and the next
			// getView does not find it still attached elsewhere.
			detachFromVisualParent();
		}

		/// <summary>
		/// Clears the field
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			detachFromVisualParent();
		}

		/// <summary>
		/// Called when the text control loses focus
		/// </summary>
		/// <param name="sender">Whatever</param>
		/// <param name="e">Whatever</param>
		private void TextControl_LostFocus( object sender, RoutedEventArgs e )
        {
            FieldChanged();
        }

        /// <summary>
        /// Gets a data template for this field type
        /// </summary>
        /// <returns>Data template</returns>
        public override DataTemplate getDataTemplate()
        {
            // A lookup that fails leaves the template null, so the next call tries the resource
            // again.
            if (TheDataTemplate == null)
            {
                try
                {
                    // get a template for text fields from app resources
                    TheDataTemplate = Application.Current.Resources["TextFieldTemplate"] as DataTemplate;
                }
                catch
                {
                    // Callers must handle a null template.
                    TheDataTemplate = null;  // can't continue ...
                }
            }

            return TheDataTemplate;
        }

		/// <summary>
		/// Removes us from UI
		/// </summary>
		public void detachFromVisualParent()
		{
			if ( m_Layout == null )
				return;

			// If the control is no longer in the tree, its Parent is null, so the recorded
			// VisualParent is used instead; only a Panel parent can have the control removed.
			object parent = m_Layout.Parent;
			if ( parent == null )
				parent = VisualParent;

			if ( parent is Panel )
			{
				((Panel)parent).Children.Remove( m_Layout );
			}
		}

		/// <summary>
		/// Focuses the control
		/// </summary>
		public override void Focus( FocusState State )
		{
			if ( m_Layout == null )
				return;

			m_Layout.Focus( State );
		}

		/// <summary>
		/// Gets the view
		/// </summary>
		/// <param name="bFillColumn">Fill column</param>
		/// <returns>View</returns>
		public FrameworkElement getView( bool bFillColumn )
		{
			if ( m_Layout != null )
				return m_Layout;

            // The control is built once; later calls return the cached instance until exitForm
            // clears it.
            m_Layout = new UserControls.SingleLineTextControl();

            m_Layout.Prompt = m_sPrompt;
            m_Layout.Required = isRequired();

            m_Layout.FieldChanged += FieldChanged;

            // Called after m_Layout is assigned, because setValueToDefault does nothing while
            // m_Layout is null.
            this.setValueToDefault();

            return m_Layout;
		}

		/// <summary>
		/// Inherited to do stuff
		/// </summary>
		public override void enterField()
		{
			base.enterField();
		}

		/// <summary>
		/// Inherited to clear field when we exit
		/// </summary>
		public override void exitForm()
		{
			base.exitForm();

			CurrentPage = null;
			// Dropping the control here means the next getView builds a fresh one.
			m_Layout = null;
		}

		/// <summary>
		/// Launches the form
		/// </summary>
		public override void launchForm()
		{
		}

		/// <summary>
		/// Restores UI to state
		/// </summary>
		public void restoreState( Bundle savedInstanceState )
		{
		}

		/// <summary>
		/// Saves UI state
		/// </summary>
		public void saveState( Bundle outState )
		{
		}

		/// <summary>
		/// Sets the value
		/// </summary>
		/// <param name="sValue">New value</param>
		/// <param name="bValueFromUI">True if value is from UI keypad</param>
		public override void setValue( string sValue, bool bValueFromUI )
		{
			if ( m_Layout != null )
			{
				// Text typed by the user is already in the control; only values set from code are
				// written back. Newlines become spaces because the control holds a single line, so
				// "a\nb" shows as "a b".
				if ( bValueFromUI == false )
				{
                    m_Layout.Text = sValue.Replace('\n',' ');
				}

				// The required mark is done for any non-empty value, even one made only of spaces.
				m_Layout.RequiredDone = string.IsNullOrEmpty(sValue) == false;
			}
		}

		public override string getValueDisplay()
		{
            // With no control there is no text, so an empty string is returned.
            if ( m_Layout == null )
                return "";
            return m_Layout.Text;
        }
    }
}
