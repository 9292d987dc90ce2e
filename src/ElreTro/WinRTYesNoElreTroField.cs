using System.Collections.Generic;

using UserControls;

using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Shapes;


namespace ElreTro
{
	/// <summary>
	/// A Yes/No field
	/// </summary>
	public class WinRTYesNoElreTroField : YesNoElreTroField, WinRTElreTroField
	{
		/// <summary>
		/// Our UI layout
		/// </summary>
        private YesNoCheckControl m_Layout;
        /// <summary>
        /// The page
        /// </summary>
        protected Page CurrentPage;

		/// <summary>
		/// Our UI control
		/// </summary>
        protected TextBox TextControl;

		/// <summary>
		/// Creates a Yes/No field
		/// </summary>
		public WinRTYesNoElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue) :
			base( iTemplateId, iId, sPrompt, isRequired, sDefaultValue )
		{
		}

		/// <summary>
		/// Frees resources on destruction
		/// </summary>
		~WinRTYesNoElreTroField()
		{
			// Unhooks the control's FieldChanged event so it stops holding and calling this field
			// after finalization.
			if ( m_Layout != null )
				m_Layout.FieldChanged -= FieldChanged;
		}

		/// <summary>
		/// Inherited to set the field value to the default
		/// </summary>
		public override void setValueToDefault()
		{
			// Without a control the default has nowhere to go; getView calls this again once the
			// control exists.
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
		/// Selection changed
		/// </summary>
		/// <param name="sender">ListBox</param>
		private void ListBoxControl_SelectionChanged( object sender, RoutedEventArgs e )
        {
            FieldChanged();
        }

        /// <summary>
        /// Removes us from UI
        /// </summary>
        public void detachFromVisualParent()
        {
            if (m_Layout == null)
                return;

            object parent = m_Layout.Parent;
            if (parent == null)
                parent = VisualParent;

            if (parent is Panel)
            {
                ((Panel)parent).Children.Remove(m_Layout);
            }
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

            // Built once per form session; exitForm clears it so the next getView creates a new
            // one.
            m_Layout = new YesNoCheckControl();
            m_Layout.Prompt = m_sPrompt;
            m_Layout.Required = isRequired();

            m_Layout.FieldChanged += FieldChanged;

            // Must come after m_Layout is assigned, because setValueToDefault returns early while
            // it is null.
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

		public override string getValueDisplay()
		{
            if (m_Layout != null)
            {
                // Three states: an unanswered field gives an empty string, otherwise "No" or
                // "Yes". With no control, the result is also empty.
                if (m_Layout.IsSet == false)
                {
                    return "";
                }
                else if (m_Layout.IsYes == false)
                {
                    return "No";
                }
                else
                {
                    return "Yes";
                }
            }
            return "";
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
				if ( bValueFromUI == false )
				{
					// The handler is detached while setting the value from code, so this change
					// does not raise FieldChanged; it is reattached afterwards.
					m_Layout.FieldChanged -= FieldChanged;

					// convert to boolean
					bool b = ((sValue != null) && (bool)(BoolString)sValue);

					// A null or empty value clears the control to the unset state rather than to
					// No.
					if ( string.IsNullOrEmpty(sValue) )
					{
						m_Layout.SetValue( YesNoCheckControl.Tristate.Null );
					}
					else
					{
						m_Layout.SetValue( (b ? YesNoCheckControl.Tristate.Yes : YesNoCheckControl.Tristate.No) );
					}

					m_Layout.FieldChanged += FieldChanged;
				}

				// The required entry counts as done once either answer is set, from code or from
				// the UI.
				m_Layout.RequiredDone = m_Layout.IsSet;
			}
		}
	}
}
