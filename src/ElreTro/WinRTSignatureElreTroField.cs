/*
 * A signature field built on the photo field. getView creates one PhotoControl on first call,
 * fills in its prompt and required flag, hooks its change event to FieldChanged and then applies
 * the default value; later calls return that same control. The finalizer removes the hook, and the
 * submission text reports how many drawings are stored.
 */
using Windows.Graphics.Display;
using Windows.UI.Core;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Shapes;
using Windows.Storage;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Input;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Controls.Primitives;

using UserControls;

namespace ElreTro
{
	/// <summary>
	/// A signature field
	/// </summary>
	public class WinRTSignatureElreTroField : WinRTPhotoElreTroField, WinRTElreTroField
	{
		/// <summary>
		/// Creates a sig field
		/// </summary>
		public WinRTSignatureElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired) : base(iTemplateId, iId, sPrompt, isRequired)
		{
			// The value is marked as XML formatted at construction, before any view exists.
			this.setXmlFormattedValue(true);
		}

		/// <summary>
		/// Frees resources on destruction
		/// </summary>
		~WinRTSignatureElreTroField()
		{
			// Only a control that getView actually created has a handler to remove.
			if ( m_Layout != null )
				m_Layout.FieldChanged -= FieldChanged;
		}

		/// <summary>
		/// Gets the view
		/// </summary>
		/// <param name="bFillColumn">Fill column</param>
		/// <returns>View</returns>
		public override FrameworkElement getView( bool bFillColumn )
		{
			// Returning the cached control means FieldChanged is subscribed only once per control.
			if ( m_Layout != null )
				return m_Layout;

			m_Layout = new PhotoControl();

			m_Layout.SetFieldInformation(this, true, false);

			m_Layout.Prompt = m_sPrompt;
            m_Layout.Required = isRequired();

            m_Layout.FieldChanged += FieldChanged;

            // This runs after the control exists and is hooked up, so the default value reaches
            // the control.
            this.setValueToDefault();

            return m_Layout;
		}

		public override string getSubmissionDisplay()
		{
			string sSig;

			// A count of 0 gives "No drawings", 1 gives "1 drawings" and 3 gives "3 drawings".
			if ( this.PhotoInfos.Count == 0 )
				sSig = "No drawings";
			else if ( this.PhotoInfos.Count == 1 )
				sSig = "1 drawings";
			else
			{
				sSig = this.PhotoInfos.Count.ToString();
				sSig += " drawings";
			}

			return sSig;
		}
    }
}
