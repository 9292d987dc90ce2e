/*
 * Holds FormIndex entries in insertion order, building them from form XML strings with a numeric
 * id per form, and offers count, emptiness and positional lookup.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ElreTro
{
    public class FormCollection
    {

        private List<FormIndex> FormIndexList = new List<FormIndex>();
        public FormCollection() { }

        public FormCollection(List<string> formXmlList)
        {
            // Counter starts at -1 and drops by one for each form added, so a form whose id is
            // missing, empty or AUTO in any letter case gets a negative id from its position: ids
            // [5, auto] give 5 and -2.
            int counter = -1;
            foreach (string formXml in formXmlList)
            {
                XDocument formDoc = XDocument.Parse(formXml);
                string sId = null;
                XAttribute idAtt = formDoc.Root.Attribute("id");
                if (idAtt != null)
                    sId = formDoc.Root.Attribute("id").Value;

                int nId = counter;
                if (!string.IsNullOrEmpty(sId) && sId.ToUpper() != "AUTO")
                    Int32.TryParse(formDoc.Root.Attribute("id").Value, out nId);

                FormIndex formIndex = new FormIndex(formDoc.Root, nId);
                if(formIndex != null)
                {
                    string parsed_xml = formDoc.Root.ToString();
                    FormIndexList.Add(formIndex);
                    counter--;
                }
            }
        }

        public void AddIndex(FormIndex Index)
        {
            this.FormIndexList.Add(Index);
        }

        public int Size()
        {
            return FormIndexList.Count;
        }

        public Boolean IsEmpty()
        {
            return FormIndexList.Count == 0;
        }

        public FormIndex GetFormIndex(int Index)
        {
            return FormIndexList[Index];
        }
    }
}
