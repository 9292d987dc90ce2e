/*
 * Declares the factory that builds forms, field groups and each kind of form field, so shared form
 * logic can create them without knowing the platform classes behind them. Every field method takes
 * the template id, the field id and the prompt first, followed by the settings of its kind.
 * createForm and createFieldGroup instead take the owning application or form.
 */
using System.Collections.Generic;


namespace ElreTro
{
    /**
     * Creates the platform's concrete form, group and field classes, so the common
     * business logic needs no platform-specific code.
     */
    public interface ElreTroClientFactory
    {
        BarCodeElreTroField createBarCodeElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, bool isMultiCode);
        CheckboxElreTroField createCheckboxField(long iTemplateId, long iId, string sPrompt, bool bGreenRed, string sDefaultValue);
        DateElreTroField createDateField(long iTemplateId, long iId, string sPrompt, bool isRequired);
        DateTimeElreTroField createDateTimeField(long iTemplateId, long iId, string sPrompt, bool isRequired);
        DisplayElreTroField createDisplayField(long iTemplateId, long iId, string sPrompt, string sDefaultValue);
        EmailElreTroField createEmailField(long iTemplateId, long iId, string sPrompt, bool isRequired);
        ElreTroFieldGroup createFieldGroup(ElreTroForm form, long iTemplateId, long iId, int iGroupIndex);
        /// <summary>
        /// The form is built from its XML text and given the id passed as Id.
        /// </summary>
        ElreTroForm createForm(ElreTroApplication application, string sFormXml, long Id);
        IndexedListElreTroField createIndexedListField(long iTemplateId, long iId, string sPrompt, List<object> choices, string sDefaultValue);
        /// <summary>
        /// Choices arrive as untyped objects, so the implementation decides what each choice holds;
        /// of the two indexed list variants, only the multi-list one takes isRequired.
        /// </summary>
        IndexedMultiListElreTroField createIndexedMultiListField(long iTemplateId, long iId, string sPrompt, bool isRequired, List<object> choices, string sDefaultValue);
        LargeTextElreTroField createLargeTextField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue);
        NotesElreTroField createNotesField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue);
        /// <summary>
        /// Numeric fields carry, beyond the text field's default value and maximum length, a
        /// precision and whether negative values are allowed.
        /// </summary>
        NumericElreTroField createNumericField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue, int iMaxLength, int iPrecision, bool allowNegatives);
        PhoneNumberElreTroField createPhoneNumberField(long iTemplateId, long iId, string sPrompt, bool isRequired);
        /// <summary>
        /// Photo and signature fields share the PictureElreTroField return type; which of the two
        /// methods is called decides the kind.
        /// </summary>
        PictureElreTroField createPhotoElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired);
        PictureElreTroField createSignatureElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired);
        QueryIndexedListElreTroField createQueryIndexedListField(long iTemplateId, long iId, string sPrompt);
        TextElreTroField createTextField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue, int iMaxLength);
        /// <summary>
        /// The time-sheet field receives its category list and an array of time values when it is
        /// created.
        /// </summary>
        TimeSheetElreTroField createTimeSheetElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, List<object> categoryList, string[] saTimeValues);
        UrlElreTroField createUrlField(long iTemplateId, long iId, string sPrompt);
        ImageElreTroField createImageField(long iTemplateId, long iId, string sPrompt);
        YesNoElreTroField createYesNoField(long iTemplateId, long iId, string sPrompt, string sDefaultValue);
        FileBrowserElreTroField createFileBrowserElreTroField(long iTemplateId, long iId, string sPrompt);
    }
}
