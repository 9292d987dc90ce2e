/*
 * A separate field type whose constructor passes ids, prompt and required flag straight to the
 * base field.
 */
namespace ElreTro
{
    public class PhoneNumberElreTroField : ElreTroField
    {
        public PhoneNumberElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired)
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
        }
    }
}
