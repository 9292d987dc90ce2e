/*
 * Listener subclass whose constructor and valuesSaved callback do nothing with what they receive.
 */
using System;

namespace ElreTro
{
	public class ContactListRepeatingSequenceListener : RepeatingSequenceListener
	{
	    public ContactListRepeatingSequenceListener()
	    {
	    }

        public void valuesSaved(RepeatingSequence repeatingSequence, String sSavedValues)
        {
        }
    }
}
