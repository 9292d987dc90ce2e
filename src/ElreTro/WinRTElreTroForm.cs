/*
 * Adapts the shared form to WinRT by routing work on fields and groups through the UI. State save
 * and restore pass the same bundle to each field group in order. For single-page forms,
 * checkAllForHide decides which groups and fields are hidden and shows or hides them.
 * processSubmission reads each field's value on the main view's dispatcher before storing it.
 * Clear and reset run on that dispatcher too. getVerifyDataDisplay builds a read-only summary of
 * prompts and values, grouped by categories taken from form attributes or generated from the
 * visible fields.
 */
using System;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Xaml.Media;
using Windows.UI;

 
namespace ElreTro
{
    //--------------------------------------------------------------
    // Class WinRTElreTroForm
    //
    // This is a winrt specific subclass of the base class that serves
    // to implement/override methods in the base class.
    //
    // It is intended to be subclassed by actually developered forms.
    //

    public class WinRTElreTroForm : ElreTroForm
    {
        protected Context m_context;
        protected FormActivity m_activity;

        //==========================================================
        // Constructor
        //
        public WinRTElreTroForm(ElreTroApplication application,
                               string sFormXml,
                               long Id)
        : base(application, sFormXml, Id)
        {
            
        }

        //==========================================================
        // volatile state interface 
        //
       public void saveState(Bundle outState)
        {
            // Every group must be a WinRTElreTroFieldGroup, since the cast is unchecked and any
            // other group type throws InvalidCastException.
            for (int i = 0; i < m_fieldGroups.Count; i++)
            {
                ((WinRTElreTroFieldGroup)getGroup(i)).saveState(outState);
            }
        }

        /// <summary>
        /// Visits groups in the same index order as saveState, so each group reads back what it
        /// wrote to the bundle.
        /// </summary>
        public void restoreState(Bundle savedInstanceState)
        {
            for (int i = 0; i < m_fieldGroups.Count; i++)
            {
                ((WinRTElreTroFieldGroup)getGroup(i)).restoreState(savedInstanceState);
            }
        }

        //==========================================================
        // Implement Abstracts
        //
        public void checkAllForHide(string LayoutType)
        {
            // Does nothing for multi-page forms or when the group list is null.
            if (m_isSinglePage && (this.m_fieldGroups != null))
            {
                for (int i = 0; i < m_fieldGroups.Count; i++)
                {
                    ElreTroFieldGroup group = getGroup(i);

                    if (group != null)
                    {
                        ElreTroFieldGroup PGroup = group.getParentGroup();

                        // A group keeps the requested layout only if it has a parent group that
                        // accepts it; a group with no parent, or whose parent cannot lay out that
                        // type, is checked as "standard".
                        string SubLayout = LayoutType;

                        //
                        // Child groups are always Standard
                        //
                        if ((PGroup == null) || (!PGroup.CanLayout(LayoutType)))
                        {
                            SubLayout = "standard";
                        }

                        // 
                        // Check for hide group at the level above group
                        //
                        group.checkForHide(SubLayout);

                        //
                        // Check for hide fields if the group is not hidden
                        //
                        if (!group.isHidden())
                        {
                            // Fields are rechecked only when their group stays visible after its
                            // own check; fields in a hidden group keep whatever hidden state they
                            // had.
                            for (int j = 0; j < group.size(); j++)
                            {
                                group.getField(j).checkForHide(SubLayout);
                            }
                        }
                        //
                        // Needed for Android, but plug-in here for consistency
                        //
                        group.SetVisible(!(group.isHidden()));
                    }
                }

                //
                // Needed for Android, but plug-in here for consistency
                //
                if (this.m_fields != null)
                {
                    // This second pass covers every form field. A field is shown only if neither
                    // its group nor the field itself is hidden.
                    for (int i = 0; i < size(); i++)
                    {
                        ElreTroField field = getField(i);

                        field.SetVisible(!(field.getGroup().isHidden() || field.isHidden()));
                    }
                }
            }
        }

        /// <summary>
        /// Supplies the title "Error"; the two-argument overload below has an empty body, so no
        /// message appears on WinRT.
        /// </summary>
        public override void displayError(string sErrorMessage)
        {
            displayError("Error", sErrorMessage);
        }

        public override void processSubmission()
        {
            LastFieldValueStore valueStore = new LastFieldValueStore();
 
            // The end time is recorded before any field value is read.
            m_EndTime = System.DateTime.Now;

            try
            {
                foreach (ElreTroField field in m_fields)
                {
                    string Value = "";
                    // Field values come from controls owned by the UI thread, so each read is
                    // dispatched there. The lambda writes into the captured Value.
                    IAsyncAction action = Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                         () =>
                         {
                             Value = field.getValueDisplay();
                         });
                    // Blocks the calling thread until the dispatched read completes, so Value
                    // holds the field's display text before it is saved.
                    action.AsTask().Wait();

                    // Every field's value goes to the master-global and last-field stores. Only
                    // LASTKNOWNSTORE fields with a non-empty store key are also saved to the local
                    // store.
                    saveLastMasterGlobalFieldValue(field, Value, true);
                    saveLastFieldValue(field, Value);
                    if (field.getDefaultType() == ElreTroField.DefaultTypes.LASTKNOWNSTORE)
                    {
                        if (!string.IsNullOrEmpty(field.getCurrentStoreKey()))
                        {
                            saveLocalStoreFieldValue(field, Value);
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                // The first exception ends the loop, so later fields are not saved; the error is
                // only appended to the debug status and is not rethrown.
                App.application.AppendDebugStatus(ex.ToString());
            }
        }

        public override void displayError(string sTitle, string sErrorMessage)
        {
        }

        protected override void displayGroup(int iGroup)
        {
            // WinRT does not need this
        }

        protected override void displayGroupAfterMessage(int iGroup, string sMessage)
        {
            // WinRT does not need this
        }

        void AddTextToVerifyDisplay(StackPanel Panel, string Text, int Indent, int Spacing, bool bBold, bool bCenter, double Opacity)
        {
            // A null or empty text adds nothing to the panel.
            if (string.IsNullOrEmpty(Text))
            {
                return;    // WinRT doesn't like empty string TextBlocks
            }
            TextBlock TB = new TextBlock();
            TB.HorizontalAlignment = Windows.UI.Xaml.HorizontalAlignment.Stretch;
            TB.TextAlignment = Windows.UI.Xaml.TextAlignment.Left;
            // Only bold and centred together select the header style, with line height 24 and top
            // margin -2. Any other combination gets a 16-point font and top margin 6. Indent sets
            // the left margin and Spacing the bottom margin.
            if (bBold && bCenter)
            {
                TB.Style = (Windows.UI.Xaml.Style)Windows.UI.Xaml.Application.Current.Resources["GroupHeaderTextStyle"];
                TB.LineHeight = 24;
                TB.Margin = new Thickness(Indent, -2, 0, Spacing);
            }
            else
            {
                TB.FontSize = 16;
                TB.Margin = new Thickness(Indent, 6, 0, Spacing);
            }
            TB.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Center;
            TB.Opacity = Opacity;
            TB.TextWrapping = Windows.UI.Xaml.TextWrapping.Wrap;
            TB.Text = Text;
            Panel.Children.Add(TB);
        }

        void AddSeparatorToVerifyDisplay(StackPanel Panel, string Title)
        {
            //
            // Form a new subcat
            //
            if (!string.IsNullOrEmpty(Title))
            {
                AddTextToVerifyDisplay(Panel, Title, 0, 0, true, true, 1.0);
            }

            //
            // add the horizontal line
            //
            Windows.UI.Xaml.Shapes.Rectangle rect = new Windows.UI.Xaml.Shapes.Rectangle();

            // A 2-pixel DarkCyan rule under the optional title closes off the category header.
            rect.Stroke = new SolidColorBrush(Colors.DarkCyan);
            rect.Height = 2;
            rect.Margin = new Thickness(0, 5, 0, 9);
            rect.HorizontalAlignment = Windows.UI.Xaml.HorizontalAlignment.Stretch;
            rect.VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Bottom;
            Panel.Children.Add(rect);
        }

        void AddFieldToVerifyDisplay(StackPanel Panel, ElreTroField field)
        {
            // The prompt is drawn dimmed at opacity 0.7 and flush left; the value lines below it
            // are indented 24.
            AddTextToVerifyDisplay(Panel, field.getPrompt(), 0, 0, false, false, 0.7);

            string sDisplay = field.getSubmissionDisplay();

            //
            // Now add the data
            //
            if (StringUtils.isEmpty(sDisplay))
            {
                // An empty submission display is shown as "--", so the value row never disappears.
                sDisplay = "--";
            }

            //
            // The field is a multilist so add each string on a separate line.
            //
            if (field is MultiListElreTroField)
            {
                //
                // Just treat them all together
                //
                sDisplay = sDisplay.Replace(";", "\n");
                // Multi-list values are joined with ';' and shown one per line. For example,
                // "Red;Blue" becomes two lines, "Red" and "Blue".
                AddTextToVerifyDisplay(Panel, sDisplay, 24, 6, false, false, 1);
            }
            else if (field is DateTimeElreTroField)
            {
                string sElapsed = null;
                DateTimeElreTroField dtField = field as DateTimeElreTroField;
                if (dtField != null)
                {
                    sElapsed = dtField.GetElapsedTimeDisplay();
                }
                // When there is an elapsed time, the date line gets zero bottom spacing so the
                // elapsed line sits right under it and carries the usual spacing of 6.
                AddTextToVerifyDisplay(Panel, sDisplay, 24, (null == sElapsed) ? 6 : 0, false, false, 1);
                if (null != sElapsed)
                {
                    //
                    // Add the elapsed time below the date
                    //
                    AddTextToVerifyDisplay(Panel, "Elapsed Time " + sElapsed, 24, 6, false, false, 1);
                }
            }
            else
            {
                AddTextToVerifyDisplay(Panel, sDisplay, 24, 6, false, false, 1);
            }
        }

        public FrameworkElement getVerifyDataDisplay()
        {
            UserControls.PageWrapGroup Wrapper = new UserControls.PageWrapGroup();
            // Categories are '~'-separated. Field lists are also '~'-separated, one per category,
            // with keys inside a list separated by '|'. For example, categories "Site~Crew" with
            // fields "a|b~c" put a and b under Site and c under Crew.
            string sCategories = getAttribute("submissionDisplayCategories");
            string sFields = getAttribute("submissionDisplayCategoryFields");
            bool bGenerate = false;

            // If either attribute is missing, both are emptied and bGenerate makes every category
            // entry use a field list built from the form's own fields.
            if (string.IsNullOrEmpty(sCategories) || string.IsNullOrEmpty(sFields))
            {
                sCategories = "";
                sFields = "";
                bGenerate = true;
            }

            string[] Cats = StringUtils.split(sCategories, '~');
            string[] SubCats = StringUtils.split(sFields, '~');

            //
            // Note that it is simpler for us to treat cats and subcats sanely.
            // That is, is allowed to have empty string categories.  
            // It is the existence of the category marker ("~") which is significant.
            //
            for (int i = 0; i < Cats.Length; i++)
            {
                bool bFirst = false;
                // Only a non-empty category name produces a header; an empty name lets its fields
                // follow on without a separator.
                if (Cats[i].Length > 0)
                {
                    bFirst = true;
                }

                string[] FieldList;
                if (bGenerate)
                {
                    // The generated list matches m_fields by index and holds "" for excluded
                    // fields. Excluded are display fields, fields in hidden or repeating groups,
                    // hidden fields, and fields whose noSubmissionDisplay attribute is true.
                    FieldList = new string[m_fields.Count];
                    for (int j = 0; j < m_fields.Count; j++)
                    {
                        FieldList[j] = "";

                        ElreTroField field = m_fields[j];

                        if (!(field is DisplayElreTroField) && 
                            !field.getGroup().isHidden() &&
                            (field.getGroup().getRepeatingSequence() == null) &&
                            !field.isHidden() &&
                            !(bool)(BoolString)field.getAttribute("noSubmissionDisplay"))
                        {
                            FieldList[j] = field.getFieldKey();
                        }
                    }
                }
                else
                {
                    FieldList = StringUtils.split(SubCats[i], '|');
                }

                for (int j = 0; j < FieldList.Length; j++)
                {
                    // Empty keys, both placeholders from generation and empty '|' entries, are
                    // skipped.
                    if (FieldList[j].Length == 0)
                    {
                        continue;
                    }

                    // A key with no matching field is skipped silently.
                    ElreTroField field = getFieldByKey(FieldList[j]);
 
                    if (field == null)
                    {
                        continue;   // just skip if not present
                    }

                    // Each field gets its own panel. The category header goes into the panel of
                    // the first field actually found, so a category whose keys all miss shows no
                    // header.
                    StackPanel Panel = new StackPanel();

                    if (bFirst)
                    {
                        AddSeparatorToVerifyDisplay(Panel, Cats[i]);
                    }
                    // Cleared after the first rendered field, so the header appears once per
                    // category.
                    bFirst = false;

                    AddFieldToVerifyDisplay(Panel, field);
 
                    Wrapper.ContentPanel.Children.Add(Panel);
                }
            }

            return Wrapper;
        }

        public FormActivity getActivity()
        {
            return m_activity;
        }

        public void setActivity(FormActivity activity)
        {
            m_activity = activity;
        }

        public Context getContext()
        {
            return m_context;
        }

        public void setContext(Context context)
        {
            m_context = context;
        }

        public override void Clear()
        {
            // Runs at once when already on the UI thread. Otherwise it dispatches base.Clear to
            // the main view and blocks until it finishes, so callers see a cleared form on return.
            if (Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.HasThreadAccess)
            {
                base.Clear();
                return;
            }
            IAsyncAction action = Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                                  () =>
                                  {
                                      base.Clear();
                                  });
            action.AsTask().Wait();
        }

        public override void reset()
        {
            // Follows the same pattern as Clear: run directly on the UI thread, or dispatch and
            // wait from any other thread.
            if (Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.HasThreadAccess)
            {
                base.reset();
                return;
            }
            IAsyncAction action = Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                                  () =>
                                  {
                                      base.reset();
                                  });
            action.AsTask().Wait();
        }

        public override void removeStoredWhittledValues()
        {
            // Nothing to do for WinRT
        }
    }
}
