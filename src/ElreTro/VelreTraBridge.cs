/*
 * Supplies an empty Bundle placeholder and a WinRT field group that keeps its form cast to the
 * WinRT form type. The group's initializeGroup decides whether the group is stand-alone, which
 * happens when it holds exactly one field of certain WinRT field kinds and the form is not
 * single-page. saveState and restoreState accept a Bundle and change no state.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

using ElreTro.Data;


namespace ElreTro
{
    /**
     * Bundle was a class in the Android DevTools library.  We just stubbed this out so that we could
     * leverage all of the common code
     */
    public class Bundle
    {
        public Bundle()
        {

        }
    }

    public class WinRTElreTroFieldGroup : ElreTroFieldGroup
    {

        WinRTElreTroForm m_WinRTForm;
        bool m_isStandAlone;

        public WinRTElreTroFieldGroup(ElreTroForm form, long iTemplateId, long iId, int iGroupIndex)
            : base(form, iTemplateId, iId, iGroupIndex)
        {
            // The cast throws InvalidCastException unless the form is a WinRTElreTroForm, so
            // groups must be built for forms made as that type.
            m_WinRTForm = (WinRTElreTroForm) form;
        }

        public override void initializeGroup()
        {
            if (size() == 1)
            {
                ElreTroField field = getField(0);

                // Both conditions must hold: a multi-page form and one of the twelve listed types,
                // matched with is so subclasses count too. For groups whose size is not one, the
                // flag keeps its previous value, false by default.
                m_isStandAlone = !m_form.isSinglePage() && (
                     (field is WinRTBarCodeElreTroField)
                  || (field is WinRTDisplayElreTroField)
                  || (field is WinRTFileBrowserElreTroField)
                  || (field is WinRTIndexedListElreTroField)
                  || (field is WinRTIndexedMultiListElreTroField)
                  || (field is WinRTLargeTextElreTroField)
                  || (field is WinRTNotesElreTroField)
                  || (field is WinRTListElreTroField)
                  || (field is WinRTMultiListElreTroField)
                  || (field is WinRTQueryIndexedListElreTroField)
                  || (field is WinRTSignatureElreTroField) 
                  || (field is WinRTTimeSheetElreTroField));
            }
        }

        public void saveState(Bundle outState)
        {

        }

        public void restoreState(Bundle savedInstanceState)
        {
        }


    }
}
