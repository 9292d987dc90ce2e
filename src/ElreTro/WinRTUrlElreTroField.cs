using System;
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
using Windows.Storage.Streams;

using Uri = System.Uri;
using Windows.Storage;
using Windows.System;

namespace ElreTro
{
	/// <summary>
	/// A URL field
	/// </summary>
	public class WinRTUrlElreTroField : UrlElreTroField, WinRTElreTroField
	{
        /// <summary>
        /// The page
        /// </summary>
        protected Page CurrentPage;

        protected ButtonControl m_Layout;
        protected ResourceFileControl m_ResourceControl;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="iId">Id</param>
		/// <param name="sPrompt">Display prompt at left side</param>
		/// <param name="isRequired">If true, field can't be empty</param>
		public WinRTUrlElreTroField( long iTemplateId, long iId, string sPrompt, bool isRequired ) :
			base( iTemplateId, iId, sPrompt, isRequired )
		{
		}

		private async void LaunchFile(String Filename)
		{
            // Files are looked up by name in the app's local folder. GetFileAsync throws if the
            // file is missing; since this method is async void, that is caught and told here.
            StorageFolder ParentFolder = ApplicationData.Current.LocalFolder; // appFileCachePath
            StorageFile OurFile = null;
            try
            {
                OurFile = await ParentFolder.GetFileAsync(Filename);
            }
            catch (System.IO.FileNotFoundException)
            {
                MessageBox.Show(null, "The requested item is not available. It was not downloaded from the server.");
            }

            if (OurFile != null)
            {
                await Windows.System.Launcher.LaunchFileAsync(OurFile);
            }
		}

        /// <summary>
        /// Called when the button is clicked.  This tries to read the URL
        /// </summary>
        /// <param name="sender">Ignored</param>
        /// <param name="e">Ignored</param>
		private void Button_Click( object sender, RoutedEventArgs e )
		{
			// Any click counts as completing the field, even if the file or link then fails to
			// open.
			m_wasClicked = true;

			Button Source = (Button)sender;
			WinRTElreTroField Field = (WinRTElreTroField)Source.CommandParameter;

            // A file id takes priority over the URL; the URL is used only when there is no file id
            // and the URL is not empty.
            if (m_FileId != null)
            {
                ResourcesStore store = new ResourcesStore();
                ResourceItem file = store.getItemByFileId(m_FileId);
                // Files that are missing or failed tell the user to retry later; files still
                // downloading or pending give a separate message.
                if (file == null || file.m_bError)
                {
                    MessageBox.Show(null, "The requested item is not available. It was not downloaded from the server.");
                }
                else if (file.m_bDownloading || file.m_bPending)
                {
                    MessageBox.Show(null, "The requested item is not available. It is still being transfered from the server. It will be available when the download completes.");
                }
                else
                {
                    LaunchFile( file.m_Filename );
                }
            }
            else if (!string.IsNullOrEmpty(m_sUrl))
            {
                // The launch is not awaited, so the code below runs straight away. A URL that is
                // not absolute and well formed is not launched.
                Uri Link;
                if (Uri.TryCreate(m_sUrl, UriKind.Absolute, out Link))
                {
                    Windows.System.Launcher.LaunchUriAsync(Link);
                }
                else
                {
                    MessageBox.Show(null, "The requested item is not available. The link is not valid.");
                }
            }

            if (m_Layout != null)
            {
                // Marks the required entry done on the button once it has been clicked.
                m_Layout.RequiredDone = m_wasClicked;
            }

            FieldChanged();
		}

		/// <summary>
		/// Inherited to do stuff
		/// </summary>
		public override void setValueToDefault()
		{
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
		/// Removes us from UI
		/// </summary>
		public void detachFromVisualParent()
		{
			if ( m_Layout == null )
				return;

            // The earlier null check means this always picks m_Layout, and only m_Layout is
            // removed.
            FrameworkElement me = (m_Layout != null) ? m_Layout : m_ResourceControl;
            object parent = me.Parent;
            if (parent == null)
                parent = VisualParent;

            if (parent is Panel)
            {
                ((Panel)parent).Children.Remove(m_Layout);
            }
		}

		/// <summary>
		/// A downloaded file shows as its resource tile, anything else as a button.
		/// </summary>
		public FrameworkElement getView( bool bFillColumn )
		{
			if ( m_ResourceControl != null )
				return m_ResourceControl;
			if ( m_Layout != null )
				return m_Layout;

			if ( m_FileId != null )
			{
				m_ResourceControl = new ResourceFileControl();
				m_ResourceControl.ResourceId = m_FileId;
				m_ResourceControl.Title = string.IsNullOrEmpty( m_sUrlLabel ) ? m_sPrompt : m_sUrlLabel;
				m_ResourceControl.Tapped += Resource_Tapped;
				return m_ResourceControl;
			}

			m_Layout = new ButtonControl();
			m_Layout.Prompt = m_sPrompt;
			m_Layout.Required = isRequired();
			m_Layout.Text = string.IsNullOrEmpty( m_sUrlLabel ) ? m_sUrl : m_sUrlLabel;
			m_Layout.OnClick += Button_Click;
			m_Layout.RequiredDone = m_wasClicked;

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
            m_ResourceControl = null;
		}

		/// <summary>
		/// Inherited for delayed setup tasks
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

        private void Resource_Tapped(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            if (sender is ResourceFileControl)
            {
                m_wasClicked = true;

                string resourceId = ((ResourceFileControl)sender).ResourceId;

                ResourcesStore store = new ResourcesStore();

                // An empty store returns early, after the field has already been marked as
                // clicked, with no message.
                if( store.Count() == 0 )
                    return;

                ResourceItem file = store.getItemByFileId(resourceId);
                if ( file == null || file.m_bError )
                {
                    MessageBox.Show(null, "The requested item is not available. It was not downloaded from the server.");
                    return;
                }
                if (file.m_bDownloading || file.m_bPending)
                {
                    MessageBox.Show(null, "The requested item is not available. It is still being transfered from the server. It will be available when the download completes.");
                    return;
                }

                LaunchFile(file.m_Filename);
            }
        }
	}
}
