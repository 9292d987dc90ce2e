/*
 * An indexed list field that is always marked required, built with null for both remaining base
 * arguments.
 */
namespace ElreTro
{
    public class QueryIndexedListElreTroField : IndexedListElreTroField
    {
        public QueryIndexedListElreTroField(long iTemplateId, long iId, string sPrompt)
            : base(iTemplateId, iId, sPrompt, true, null, null)
        {
        }
    }
}
