/*
 * Builds the WinRT form, group and field objects for the shared form code, each create method
 * calling one WinRT subclass constructor and passing its arguments through in the same order. A
 * few arguments are fixed here instead: the checkbox is always created as required, URL and image
 * fields get false, and the list, indexed list and yes/no fields receive bRequireSingleSelect,
 * which this class never reassigns from false. createForm and createFieldGroup go together,
 * because the group casts its form to the WinRT form type. createOtherField returns null for every
 * type name.
 */
using System.Collections.Generic;


namespace ElreTro
{
    /**
     * A factory class that is used to create concrete instances of 
     * the form classes.  This factory implementation is for the WinRT platform.
     * This class is used so that the library can
     * be used on many platforms without specific coding required in the
     * common business logic and asynchronous tasks.
     */
    public class WinRTElreTroClientFactory : ElreTroClientFactory
    {

        /**
         * Passed to the list fields to tell them whether a single selection is required.
         */
        private bool bRequireSingleSelect = false;

        /**
         * Constructor
         */
        public WinRTElreTroClientFactory()
        {
        }


        /// <summary>
        /// isMultiCode is passed straight to the barcode field along with the required flag.
        /// </summary>
        public BarCodeElreTroField createBarCodeElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, bool isMultiCode)
        {
            return new WinRTBarCodeElreTroField(iTemplateId, iId, sPrompt, isRequired, isMultiCode);
        }

        public CheckboxElreTroField createCheckboxField(long iTemplateId, long iId, string sPrompt, bool bGreenRed, string sDefaultValue)
        {
            // There is no isRequired parameter; the literal true fills that slot, ahead of the
            // green/red flag and default value.
            return new WinRTCheckboxElreTroField(iTemplateId, iId, sPrompt, true, bGreenRed, sDefaultValue);
        }

        public DateElreTroField createDateField(long iTemplateId, long iId, string sPrompt, bool isRequired)
        {
            return new WinRTDateElreTroField(iTemplateId, iId, sPrompt, isRequired);
        }

        public DateTimeElreTroField createDateTimeField(long iTemplateId, long iId, string sPrompt, bool isRequired)
        {
            return new WinRTDateTimeElreTroField(iTemplateId, iId, sPrompt, isRequired);
        }

        public DisplayElreTroField createDisplayField(long iTemplateId, long iId, string sPrompt, string sDefaultValue)
        {
            return new WinRTDisplayElreTroField(iTemplateId, iId, sPrompt, sDefaultValue);
        }

        /**
         * Default Email implementation creation method
         */

        public EmailElreTroField createEmailField(long iTemplateId, long iId, string sPrompt, bool isRequired)
        {
            return new WinRTEmailElreTroField(iTemplateId, iId, sPrompt, isRequired);
        }

        /**
         *  Create WinRT specific FieldGroup object that contains FieldGroup. It ties into a page technique
         */
        public ElreTroFieldGroup createFieldGroup(ElreTroForm form, long iTemplateId, long iId, int iGroupIndex)
        {
            // The group constructor casts form to WinRTElreTroForm, so the form should come from
            // createForm below or the cast throws.
            return new WinRTElreTroFieldGroup(form, iTemplateId, iId, iGroupIndex);
        }
        

        /**
         * Use this method to create a WinRT specific type of form objects
         */
         public ElreTroForm createForm(ElreTroApplication application, string sFormXml, long Id)
        {
            // The form comes back as the WinRT type that createFieldGroup's groups require.
            return new WinRTElreTroForm(application, sFormXml, Id);
        }

         public IndexedListElreTroField createIndexedListField(long iTemplateId, long iId, string sPrompt, List<object> choices, string sDefaultValue)
         {
             // bRequireSingleSelect, always false, fills the position where other fields take
             // isRequired.
             return new WinRTIndexedListElreTroField(iTemplateId, iId, sPrompt, bRequireSingleSelect, choices, sDefaultValue);
         }
        
        public IndexedMultiListElreTroField createIndexedMultiListField(long iTemplateId, long iId, string sPrompt, bool isRequired, List<object> choices, string sDefaultValue)
        {
            return new WinRTIndexedMultiListElreTroField(iTemplateId, iId, sPrompt, isRequired, choices, sDefaultValue);
        }

        public LargeTextElreTroField createLargeTextField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue)
        {
            return new WinRTLargeTextElreTroField(iTemplateId, iId, sPrompt, isRequired, sDefaultValue);
        }

        public NotesElreTroField createNotesField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue)
        {
            return new WinRTNotesElreTroField(iTemplateId, iId, sPrompt, isRequired, sDefaultValue);
        }

        public ListElreTroField createListField(long iTemplateId, long iId, string sPrompt, List<object> choices, string sDefaultValue)
        {
            // Same as the indexed list: the single-select flag, false, is passed in the required
            // position.
            return new WinRTListElreTroField(iTemplateId, iId, sPrompt, bRequireSingleSelect, choices, sDefaultValue);
        }

        public MultiListElreTroField createMultiListField(long iTemplateId, long iId, string sPrompt, bool isRequired, List<object> choices, string sDefaultValue)
        {
            return new WinRTMultiListElreTroField(iTemplateId, iId, sPrompt, isRequired, choices, sDefaultValue);
        }

        public NumericElreTroField createNumericField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue,
            int iMaxLength, int iPrecision, bool allowNegatives)
        {
            // Maximum length, precision and the negatives flag go through unchanged; no range
            // check is made here.
            return new WinRTNumericElreTroField(iTemplateId, iId, sPrompt, isRequired, sDefaultValue, iMaxLength, iPrecision, allowNegatives);
        }

        public ElreTroField createOtherField(string sType, long iTemplateId, long iId, string sPrompt, bool isRequired, Dictionary<string, object> attributes)
        {
            // Every sType gives null, so callers must handle a null field for any type outside
            // this factory's methods.
            return null;
        }

        public PhoneNumberElreTroField createPhoneNumberField(long iTemplateId, long iId, string sPrompt, bool isRequired)
        {
            return new WinRTPhoneNumberElreTroField(iTemplateId, iId, sPrompt, isRequired);
        }

        public PictureElreTroField createPhotoElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired)
        {
            // Photo and signature fields share the PictureElreTroField return type, so callers
            // tell them apart only by runtime type.
            return new WinRTPhotoElreTroField(iTemplateId, iId, sPrompt, isRequired);
        }

        public PictureElreTroField createSignatureElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired)
        {
            // A signature field alone in a group on a multi-page form makes that group
            // stand-alone.
            return new WinRTSignatureElreTroField(iTemplateId, iId, sPrompt, isRequired);
        }

        public QueryIndexedListElreTroField createQueryIndexedListField(long iTemplateId, long iId, string sPrompt)
        {
            // Takes only a prompt; no required flag, choices or default value reach this field.
            return new WinRTQueryIndexedListElreTroField(iTemplateId, iId, sPrompt);
        }

        public TextElreTroField createTextField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue, int iMaxLength) {
                return new WinRTTextElreTroField(iTemplateId, iId, sPrompt, isRequired, sDefaultValue, iMaxLength);
        }

        public TimeSheetElreTroField createTimeSheetElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, List<object> categoryList, string[] saTimeValues)
        {
            // The category list and time values array are handed over as given, including null.
            return new WinRTTimeSheetElreTroField(iTemplateId, iId, sPrompt, isRequired, categoryList, saTimeValues);
        }

        public UrlElreTroField createUrlField(long iTemplateId, long iId, string sPrompt)
        {
            // The literal false fills the fourth constructor argument, as for the image field
            // below.
            return new WinRTUrlElreTroField(iTemplateId, iId, sPrompt, false);
        }

        public ImageElreTroField createImageField(long iTemplateId, long iId, string sPrompt)
        {
            return new WinRTImageElreTroField(iTemplateId, iId, sPrompt, false);
        }

        public YesNoElreTroField createYesNoField(long iTemplateId, long iId, string sPrompt, string sDefaultValue)
        {
            // The yes/no field also receives the single-select flag, which is false here.
            return new WinRTYesNoElreTroField(iTemplateId, iId, sPrompt, bRequireSingleSelect, sDefaultValue);
        }

        public FileBrowserElreTroField createFileBrowserElreTroField(long iTemplateId, long iId, string sPrompt)
        {
            // Built from the template id, id and prompt only.
            return new WinRTFileBrowserElreTroField(iTemplateId, iId, sPrompt);
        }
    }
}
