/*
 * A notes field backed by one NotesControl that getView creates on its first call, wiring
 * FieldChanged and then applying the default value. setValue and getValueDisplay go through the
 * control's Text, so the displayed value is empty and setValue does nothing while no control
 * exists. When the base class selects a note-history set, the control's list is refilled. reset
 * and Clear remove the control from its panel, and exitForm drops the reference so the next
 * getView builds a new one.
 */
using System;
using System.Collections.Generic;


using System.Xml.Linq;
using ElreTro.Common;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace ElreTro
{
    public class WinRTNotesElreTroField : NotesElreTroField, WinRTElreTroField
    {

        /// <summary>
        /// Set to null in exitForm; no other use appears in this class.
        /// </summary>
        protected Page CurrentPage;
        protected UserControls.NotesControl m_Layout;

        /************************************************************
        *
        *   Constructor/Destructor
        *
        **************************************************************/

        public WinRTNotesElreTroField(long iTemplateId, long iId, String sPrompt, bool isRequired, String sDefaultValue)
            : base(iTemplateId, iId, sPrompt, isRequired, sDefaultValue)
        {
        }

        /// <summary>
        /// The finalizer unsubscribes this field from the control's FieldChanged event if the
        /// control was ever built.
        /// </summary>
        ~WinRTNotesElreTroField()
        {
            if (m_Layout != null)
            {
                m_Layout.FieldChanged -= FieldChanged;
            }
        }

        /************************************************************
        *
        *   Values
        *
        **************************************************************/

        public override void setValueToDefault()
        {
            // Until getView has built the control there is nowhere to show a default, so the base
            // call is deferred.
            if (m_Layout == null)
            {
                return;
            }

            base.setValueToDefault();
        }

        public override void reset()
        {
            base.reset();
            detachFromVisualParent();
        }

        public override void Clear()
        {
            base.Clear();
            detachFromVisualParent();
        }
        private void TextControl_LostFocus(object sender, RoutedEventArgs e)
        {
            FieldChanged();
        }

        /// <summary>
        /// Removes the control from its Parent, or from VisualParent when Parent is null. This is
        /// done only when that parent is a Panel.
        /// </summary>
        public void detachFromVisualParent()
        {
            if (m_Layout == null)
            {
                return;
            }

            object parent = m_Layout.Parent;
            if (parent == null)
            {
                parent = VisualParent;
            }
            if (parent is Panel)
            {
                ((Panel)parent).Children.Remove(m_Layout);
            }
        }

        /*************************************************************
        * 
        *    Display
        *    
        **************************************************************/

        // When user chooses the note set to edit, we load it
        public override bool selectNoteHistorySet(String sKey)
        {
            bool bSelect = base.selectNoteHistorySet(sKey);
            // The control's list is refilled only when the base class accepted the key and a
            // control exists.
            if (bSelect && m_Layout != null)
            {
                m_Layout.FillList();
            }

            return bSelect;
        }

        /// <summary>
        /// bFillColumn is ignored; the same single control is used in every layout.
        /// </summary>
        public FrameworkElement getView(bool bFillColumn)
        {
            if (m_Layout != null)
            {
                return m_Layout;
            }

            m_Layout = new UserControls.NotesControl();
            m_Layout.Prompt = m_sPrompt;
            m_Layout.Required = isRequired();
            // The field is handed to the control before the default is applied, so the control
            // already knows its field when the value arrives.
            m_Layout.SetFieldInformation(this);
            m_Layout.FieldChanged += FieldChanged;
            setValueToDefault();

            return m_Layout;
        }

        public override void enterField()
        {
            base.enterField();
        }

        public override void exitForm()
        {
            base.exitForm();

            CurrentPage = null;
            m_Layout = null;
        }

        public override void launchForm()
        {
        }

        public void restoreState(Bundle savedInstanceState)
        {
        }

        public void saveState(Bundle outState)
        {
        }

        public override void setValue(String sValue, bool bValueFromUI)
        {
            if (m_Layout != null)
            {
                // Text that came from the UI is already in the control and is not written back.
                // The required marker is updated in both cases.
                if (!bValueFromUI)
                {
                    m_Layout.Text = sValue;
                }
                m_Layout.RequiredDone = !String.IsNullOrEmpty(sValue);
            }
        }

        public override String getValueDisplay()
        {
            // The value is read from the control's text, so without a control the result is "".
            if (m_Layout == null)
            {
                return "";
            }
            return m_Layout.Text;
        }
    }
}
