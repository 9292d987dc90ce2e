/*
 * A large-text field that adds only a default value set at construction.
 */
namespace ElreTro
{
	public class LargeTextElreTroField : ElreTroField
	{
		public LargeTextElreTroField (long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue)
			: base(iTemplateId, iId, sPrompt, isRequired){
			setDefaultValue(sDefaultValue);
		}
	}
}
