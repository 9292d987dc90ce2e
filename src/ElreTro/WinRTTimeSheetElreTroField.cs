/*
 * A time sheet field that keeps a total in minutes and renders it in two formats. getValueDisplay
 * builds a TimeSheet XML element carrying that total, with one Category element for each entry in
 * the category list. getSubmissionDisplay builds a text summary: the total as h:mm, a dashed rule,
 * then each category's label. Each category entry is a string array, with the id at index 0 and
 * the label at index 1. launchForm calls getView, which only returns the stored layout; exitForm
 * clears that layout, and setValueToDefault does nothing while it is null.
 */
using System.Collections.Generic;
using System.Linq;

using UserControls;
using System.ComponentModel;

using Windows.Foundation;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;


using Colors = Windows.UI.Colors;

namespace ElreTro
{
	/// <summary>
	/// A time sheet field
	/// </summary>
	public class WinRTTimeSheetElreTroField : TimeSheetElreTroField, WinRTElreTroField
	{
		/// <summary>
		/// Our UI layout
		/// </summary>
        private FrameworkElement m_timesheetLayout;

        /// <summary>
        /// This is the total that both display methods report.
        /// </summary>
        private int m_iTotalMinutes;

		/// <summary>
		/// Creates a time sheet field
		/// </summary>
		public WinRTTimeSheetElreTroField( long iTemplateId, long iId, string sPrompt, bool isRequired, List<object> categoryList, string[] saTimeValues) :
			base( iTemplateId, iId, sPrompt, isRequired, categoryList, saTimeValues )
		{
		}

		public override void launchForm()
		{
			base.launchForm();
			// Calling getView here comes after the base setup has run.
			getView(false);
		}

		public void updateTimeValues()
		{
		}

		public override void setValueToDefault()
		{
			// Defaults are skipped while no layout exists.
			if ( m_timesheetLayout == null )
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
		/// Removes us from UI
		/// </summary>
		public void detachFromVisualParent()
		{
			if ( m_timesheetLayout == null )
				return;

			// The control's own Parent is tried first, then VisualParent, and the control is
			// removed only if that parent is a Panel.
			object parent = m_timesheetLayout.Parent;
			if ( parent == null )
				parent = VisualParent;

			if ( parent is Panel )
			{
				((Panel)parent).Children.Remove( m_timesheetLayout );
			}
		}

		/// <summary>
		/// Gets the view
		/// </summary>
		/// <param name="bFillColumn">Fill column</param>
		/// <returns>View</returns>
		public FrameworkElement getView( bool bFillColumn )
		{
			if ( m_timesheetLayout != null )
				return m_timesheetLayout;

            return m_timesheetLayout;
		}

		// Timesheet stuff
		private int getMinutes( string sTimeDisplay )
		{
			// For example, "1:05" gives 1 * 60 + 5 = 65; int.Parse throws if either part is not a
			// number.
			string[] sa = StringUtils.split( sTimeDisplay, ':' );
			return int.Parse(sa[0]) * 60 + int.Parse(sa[1]);
		}

		private string getTimeDisplay( int iMinutes )
		{
			// For example, 65 gives h = 1 and m = 5, shown as "1:05", and 130 gives "2:10".
			// Minutes are padded to two digits, but hours are not.
			int h = iMinutes / 60;
			int m = iMinutes % 60;
			string s = "";
			s += h;
			s += ":";
			if ( m < 10 )
				s += "0";
			s += m;
			return s;
		}

		/// <summary>
		/// Inherited to clear field when we exit
		/// </summary>
		public override void exitForm()
		{
			base.exitForm();
			m_timesheetLayout = null;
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
			string sData;

			sData = "";
			// The total goes into the totalMinutes attribute, for example totalMinutes="90".
			sData += "<TimeSheet totalMinutes=\"";
			sData += m_iTotalMinutes;
			sData += "\">";

			for ( int i = 0; i < m_categoryList.Count; i++ )
			{
				// Each list entry must be a string array, or the cast throws.
				string[] saCategory = (string[])m_categoryList[i];
				sData += "<Category id=\"";
				sData += saCategory[0];
				sData += "\" minutes=\"";
				sData += "\" />";
			}

			sData += "</TimeSheet>";

			return sData;
		}

		public override string getSubmissionDisplay()
		{
			string sData;

			sData = "";
			// With 90 minutes, the first line reads "Total Hours:  1:30".
			sData += "Total Hours:  ";
			sData += getTimeDisplay(m_iTotalMinutes);
			sData += "\n----------------\n";

			for ( int i = 0; i < m_categoryList.Count; i++ )
			{
				string[] saCategory = (string[])m_categoryList[i];
				// The label at index 1 is shown here, while the XML uses the id at index 0.
				sData += saCategory[1];
				sData += ":  ";
			}

			return sData;
		}

		public override void initialize()
		{
		}

        public override void setValue(string sValue, bool bValueFromUI)
        {
		}
	}
}
