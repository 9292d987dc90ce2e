/*
 * Wraps a date picker and an optional time picker as one form field whose value is read and
 * written as text. The Text setter parses slash, colon, space or dot separated numbers into the
 * pickers, or leaves them at the current moment, and dims and disables them when given an empty
 * value. User edits in either picker mark the value as set and undim the pickers. Those edits, the
 * clock button and focus loss call the FieldChanged callback, and its result sets the required
 * marker's opacity.
 */
using System;
using System.Linq;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace UserControls
{
    public partial class DateTimeControl : UserControl
    {
        /// <summary>
        /// Fixed by the constructor; decides whether the time picker is shown and whether Text
        /// appends a time part.
        /// </summary>
        private bool m_bShowTime = false;
        /// <summary>
        /// False means the field holds no value: Text returns an empty string and the pickers stay
        /// dimmed until a picker change or a non-empty Text marks it set.
        /// </summary>
        private bool m_bIsSet = false;
        private bool _ReadOnly = false;
        /// <summary>
        /// Callback run after a change or focus loss; its result is treated as whether the
        /// requirement is now met and goes to RequiredDone.
        /// </summary>
        public Func<bool> FieldChanged;

        public DateTimeControl( bool bShowTime)
        {
            this.InitializeComponent();

            // The flag must be stored before Text is ever read or written, since both depend on
            // it.
            m_bShowTime = bShowTime;

            // if we don't show the time, hide the time picker
            if (!m_bShowTime)
            {
                timePicker.Visibility = Visibility.Collapsed;
            }
        }

        public string Prompt
        {
            get
            {
                return PromptControl.Text;
            }

            set
            {
                PromptControl.Text = value;
                PromptControl.Visibility = ((string.IsNullOrEmpty(value)) ? Visibility.Collapsed : Visibility.Visible);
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
                RequiredMarker.Visibility = ((value) ? Visibility.Visible : Visibility.Collapsed);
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
                // A met requirement leaves the marker visible at half opacity instead of hiding
                // it.
                RequiredMarker.Opacity = value ? 0.5 : 1.0;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return _ReadOnly;
            }
            set
            {
                _ReadOnly = value;
                // The Text setter and both change handlers later combine this flag with m_bIsSet
                // when they set IsEnabled again.
                datePicker.IsEnabled = !value;
                timePicker.IsEnabled = !value;
            }
        }

        /// <summary>
        /// gets the datetime object for the value selected
        /// </summary>
        public System.DateTime GetDateTime()
        {
            // get the date selected
            DateTimeOffset date = datePicker.Date;
            TimeSpan time = timePicker.Time;
            // Only whole seconds are kept, and the result is a DateTime of unspecified kind with
            // the picker's offset dropped; this does not check m_bIsSet.
            DateTime dt = new DateTime(date.Year, date.Month, date.Day, time.Hours, time.Minutes, time.Seconds);

            return dt;
        }
        /// <summary>
        /// gets or sets the selected date and time as text
        /// </summary>
        public string Text
        {
            get
            {
                string value = "";
                if( !m_bIsSet )
                {
                    value = "";
                }
                else
                {
                    // get the date selected
                    DateTimeOffset date = datePicker.Date;
                    TimeSpan time = timePicker.Time;
                    // Date 4 March 2021 with time 9:05:07 gives "2021/03/04 9:05:07.000"; hours
                    // are not zero-padded and milliseconds are always written as .000.
                    value = string.Format("{0}/{1}/{2}", date.Year, date.Month.ToString("D2"), date.Day.ToString("D2"));
                    if (m_bShowTime)
                    {
                        value += string.Format(" {0}:{1}:{2}.000", time.Hours, time.Minutes.ToString("D2"), time.Seconds.ToString("D2"));
                    }
                }
                
                return value;

            }
            set
            {
                // unhook the change handlers while the values are set
                datePicker.DateChanged -= DatePicker_DateChanged;
                timePicker.TimeChanged -= TimePicker_DateChanged;

                // Without the unhooking above, assigning Date and Time below would raise the
                // change handlers, which force m_bIsSet to true, undim the pickers and call
                // FieldChanged.
                m_bIsSet = !string.IsNullOrEmpty(value);
                datePicker.Opacity = m_bIsSet ? 1.0 : 0.4;
                datePicker.IsEnabled = m_bIsSet && !_ReadOnly;
                datePicker.IsTabStop = m_bIsSet && !_ReadOnly;
 
                timePicker.Opacity = m_bIsSet ? 1.0 : 0.4;
                timePicker.IsEnabled = m_bIsSet && !_ReadOnly;
                timePicker.IsTabStop = m_bIsSet && !_ReadOnly;
 
                // default to the current date and time
                datePicker.Date = DateTimeOffset.Now;
                timePicker.Time = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                // Case-insensitive "CURRENTDATE" keeps the current date and time set just above,
                // as does any input that fails to parse.
                if( !string.IsNullOrEmpty( value ) && (value.ToUpper() != "CURRENTDATE"))
                {
                    // set the values
                    string sValue = value.Replace('/', ',').Replace(':', ',').Replace(' ',',').Replace('.', ',');
                    // Every separator becomes a comma, so "3/4/2021" gives 3 items and "3/4/2021
                    // 10:30:15.000" gives 7; any other count leaves the pickers at now.
                    string[] sItems = sValue.Split(',');
                    if ((sItems.Count() == 3) || (sItems.Count() == 6) || (sItems.Count() == 7))
                    {
                        int nMonth = 0;
                        int nDay = 0;
                        int nYear = 0;
                        int nHour = 0;
                        int nMin = 0;
                        int nSecs = 0;

                        try
                        {
                            nMonth = Int32.Parse(sItems[0]);
                            nDay = Int32.Parse(sItems[1]);
                            nYear = Int32.Parse(sItems[2]);
                            // With 6 or 7 items the first three time fields are used; a seventh
                            // item is ignored.
                            if (sItems.Count() > 3)
                            {
                                nHour = Int32.Parse(sItems[3]);
                                nMin = Int32.Parse(sItems[4]);
                                nSecs = Int32.Parse(sItems[5]);
                            }

                            try
                            {
                                // create the datetime offset
                                DateTimeOffset dto = new DateTimeOffset(nMonth, nDay, nYear, nHour, nMin, nSecs, new TimeSpan(0));
                                datePicker.Date = dto;
                            }
                            catch { }

                            try
                            {
                                // create the timespan
                                TimeSpan ts = new TimeSpan(nHour, nMin, nSecs);
                                timePicker.Time = ts;
                            }
                            catch { }
                        }
                        catch
                        {

                        }
                    }
                }

                // Handlers are attached again only after the values are in place, so only later
                // edits in a picker count as user changes.
                datePicker.DateChanged += DatePicker_DateChanged;
                timePicker.TimeChanged += TimePicker_DateChanged;

            }
        }
        /// <summary>
        /// Calls FieldChanged, if assigned, and reflects its result in the required marker.
        /// </summary>
        private void TheTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // if the requirement has been changed, notify the field
            if (FieldChanged != null)
            {
                bool bRes = FieldChanged();
                RequiredDone = bRes;
            }
        }

        private void DatePicker_DateChanged(object sender, DatePickerValueChangedEventArgs e)
        {
            // Any date change makes the field count as set, so later Text reads return a formatted
            // value instead of an empty string.
            m_bIsSet = true;

            // turn everything on full blast
            datePicker.Opacity = 1.0;
            timePicker.Opacity = 1.0;
            datePicker.IsEnabled = !_ReadOnly;
            datePicker.IsTabStop = !_ReadOnly;

            timePicker.IsEnabled = !_ReadOnly;
            timePicker.IsTabStop = !_ReadOnly;

            // if the requirement has been changed, notify the field
            if (FieldChanged != null)
            {
                bool bRes = FieldChanged();
                RequiredDone = bRes;
            }
        }

        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Marking the tap handled keeps it from bubbling to handlers on parent elements.
            e.Handled = true;
        }

        private void TimePicker_DateChanged(object sender, TimePickerValueChangedEventArgs e)
        {
            // Does the same work as the date handler, so editing only the time also marks the
            // field set and undims both pickers.
            m_bIsSet = true;

            // turn everything on full blast
            datePicker.Opacity = 1.0;
            timePicker.Opacity = 1.0;
            datePicker.IsEnabled = !_ReadOnly;
            datePicker.IsTabStop = !_ReadOnly;

            timePicker.IsEnabled = !_ReadOnly;
            timePicker.IsTabStop = !_ReadOnly;


            // if the requirement has been changed, notify the field
            if (FieldChanged != null)
            {
                bool bRes = FieldChanged();
                RequiredDone = bRes;
            }
        }

        private void ClockButton_Click(object sender, RoutedEventArgs e)
        {
            // if we're readonly and a value has been sent to us, ignore the clock
            if( (_ReadOnly) && (m_bIsSet))
            {
                // A read-only field is left unchanged once it holds a value, but a read-only empty
                // field can still be filled with now.
                return;
            }

            // we want to set the value of the control to the current date
            Text = "CURRENTDATE";

            // if the requirement has been changed, notify the field
            if (FieldChanged != null)
            {
                // The Text setter detaches the change handlers while it writes, so FieldChanged
                // has to be called here directly.
                bool bRes = FieldChanged();
                RequiredDone = bRes;
            }

        }
    }
}
