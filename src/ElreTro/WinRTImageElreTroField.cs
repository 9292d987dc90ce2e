using System.Collections.Generic;

using UserControls;

using Windows.Foundation;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Shapes;

using Colors = Windows.UI.Colors;

namespace ElreTro
{
	/// <summary>
	/// An image field
	/// </summary>
	public class WinRTImageElreTroField : ImageElreTroField, WinRTElreTroField
	{
        /// <summary>
        /// The page
        /// </summary>
        protected Page CurrentPage;

        /// <summary>
        /// Our UI view
        /// </summary>
        protected ImageControl m_Layout;


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="iId">Id</param>
		/// <param name="sPrompt">Display prompt at left side</param>
		/// <param name="isRequired">If true, field can't be empty</param>
		public WinRTImageElreTroField( long iTemplateId, long iId, string sPrompt, bool isRequired ) :
			base( iTemplateId, iId, sPrompt, isRequired )
		{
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

			// The live Parent is preferred; VisualParent covers a control that has already left
			// the tree.
			object parent = m_Layout.Parent;
			if ( parent == null )
				parent = VisualParent;

			if ( parent is Panel )
			{
				((Panel)parent).Children.Remove( m_Layout );
			}
		}

		/// <summary>
		/// Gets the layout view
		/// </summary>
		/// <param name="bFillColumn">Fill column</param>
		/// <returns>View</returns>
		public FrameworkElement getView( bool bFillColumn )
		{
			if ( m_Layout != null )
				return m_Layout;

			// The control is built once and shows the stored local path and file id as they are
			// when it is created; later changes are not pushed to a cached control.
			m_Layout = new ImageControl();
            m_Layout.Prompt = m_sPrompt;
            m_Layout.Required = isRequired();
            m_Layout.LocalPath = m_LocalPath;
            m_Layout.ResourceId = m_FileId;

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
            // The next getView builds a new control.
            m_Layout = null;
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
	}
}
