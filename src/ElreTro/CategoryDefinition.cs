/*
 * Models one node of a category tree: a title, subtitle and numeric ID, plus nested child
 * categories.
 */
using System.Collections.Generic;

namespace ElreTro
{
    public class CategoryDefinition
    {
        public string m_Title { get; set; }

        public string m_Subtitle { get; set; }

        public long m_ID { get; set; }

        public List<CategoryDefinition> m_Children { get; set; }

        public CategoryDefinition (string sTitle, string Subtitle,  long ID) 
        {
            m_Title = sTitle;
            m_Subtitle = Subtitle;
            m_ID = ID;
            // Starting with an empty list lets callers add children without a null check.
            m_Children = new List<CategoryDefinition>();
        }

    }
}
