using System;
using System.Collections.Generic;

namespace ElreTro
{
    /// <summary>
    /// A list field whose choices come in keyed choice sets.
    /// </summary>
    public interface KeyedIndexedList
    {
        void addSelectionKeyReferences(List<object> references);
        void addChoiceSet(string sKey, List<Object> choices, Dictionary<string, Object> validationIndexTable, string sCommand, Dictionary<string, string> attrTable);
        bool selectChoiceSet(int Index);
        int getChoiceSetCount();
        bool selectNextChoiceSet();
    }

    /// <summary>
    /// Marks a list field that takes more than one selection.
    /// </summary>
    public interface MultiList
    {
    }
}
