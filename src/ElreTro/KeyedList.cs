/*
 * Contract for refreshing choices, building string lists, and reporting emptiness.
 */
using System.Collections.Generic;

namespace ElreTro
{
    public interface KeyedList
    {
		void updateChoices();
		List<string> populateList();
		List<string> populateListSelections();
		bool isEmpty();
    }
}
