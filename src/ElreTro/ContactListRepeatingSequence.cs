/*
 * Subclasses RepeatingSequence and passes its form and field straight to the base constructor.
 */
namespace ElreTro
{
	public class ContactListRepeatingSequence : RepeatingSequence
	{
	    public ContactListRepeatingSequence(ElreTroForm form, ElreTroField Field)
            :base (form, Field)
        {
        }
    }
}
