using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTro {
    // RepeatingSequenceItem holds an iterations actual fields and values in
    // a separate copy of a field group, bound to this iteration
    public class RepeatingSequenceItem {
        protected RepeatingSequence m_repeatingSequence;// owning repeating sequence
        protected long m_iItemId;                // item id
        protected string m_sCommand;             // action command (add, update, delete)
        protected string m_sReferenceId;         // optional reference iteration id
        /// <summary>
        /// Keys are the field's template id and field id joined by "_", for example template 12 and
        /// field "7" give "12_7".
        /// </summary>
        protected Dictionary<string, object> m_valuesMap = new Dictionary<string, object>(); // values map for storage/replication

        public RepeatingSequenceItem(RepeatingSequence repeatingSequence, long iItemId, string sCommand)
        {
            this.m_repeatingSequence = repeatingSequence;
            this.m_iItemId = iItemId;
            this.m_sCommand = sCommand;
        }

        public void clearValues()
        {
            m_valuesMap.Clear();
        }

        /// <summary>
        /// The values map is emptied first, so it holds only the fields of the current groups
        /// afterwards.
        /// </summary>
        public void gatherValues()
        {
            clearValues();
            for (int g = 0; g < m_repeatingSequence.getNumberOfGroups(); g++) {
                ElreTroFieldGroup origGroup = m_repeatingSequence.getGroup(g);
                for (int f = 0; f < origGroup.size(); f++) {
                    ElreTroField field = origGroup.getField(f);
                    // Add throws if two fields give the same template id and field id, leaving the
                    // map half filled.
                    m_valuesMap.Add(field.getTemplateId().ToString() + "_" + field.getId(), field.getValueDisplay());
                }
            }
        }

        // Generate iteration XML
        public string getIterationXml()
        {
            // Start with the iteration command 
            string sXml = "<Iteration action=\"";
            sXml += m_sCommand;
            sXml += "\" rs_itemId=\"";
            sXml += m_iItemId;
            sXml += "\"";

            // Optional reference id
            if (!StringUtils.isEmpty(m_sReferenceId)) {
                sXml += " referenceId=\"";
                sXml += m_sReferenceId;
                sXml += "\"";
            }

            sXml += ">";

            // Only update fields if not deleting
            if (!m_sCommand.Equals("delete")) {
                // Add field that belong to the repeating sequence
                // Iterate through repeating field groups, fetching their copies from the iteration value map 
                for (int g = 0; g < m_repeatingSequence.getNumberOfGroups(); g++) {
                    ElreTroFieldGroup origGroup = m_repeatingSequence.getGroup(g);

                    for (int f = 0; f < origGroup.size(); f++) {

                        ElreTroField field = origGroup.getField(f);
                        // The indexer throws if a field has no entry, for example when
                        // gatherValues ran before a field was added; a stored value that is not a
                        // string fails the cast.
                        String sValue = (String)m_valuesMap[field.getTemplateId().ToString() + "_" + field.getId()];
                        if (sValue == null)
                            sValue = "";

                        // This writes the iteration's value into the shared field object, so after
                        // the call the group's fields hold the values of the last iteration
                        // written.
                        field.setValue(sValue, false);

                        // Field values go in the order of the groups and of the fields within each
                        // group.
                        sXml += field.GetFieldValueXmlNode();
                    }
                }
            }

            sXml += "</Iteration>";

            return sXml;
        }

        // Getters & setters

        public long getItemId()
        {
            return m_iItemId;
        }

        public void setItemId(long itemId)
        {
            this.m_iItemId = itemId;
        }

        public Dictionary<string, object> getValuesMap()
        {
            return m_valuesMap;
        }

        public void setValuesMap(Dictionary<String, object> valuesMap)
        {
            this.m_valuesMap = valuesMap;
        }

        public RepeatingSequence getRepeatingSequence()
        {
            return m_repeatingSequence;
        }

        public String getCommand()
        {
            return m_sCommand;
        }

        public String getReferenceId()
        {
            return m_sReferenceId;
        }

        public void setReferenceId(string referenceId)
        {
            this.m_sReferenceId = referenceId;
        }
    } // RepeatingSequenceItem class
} // namespace
