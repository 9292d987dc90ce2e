/*
 * File picker field whose filters come from two attributes. initialize parses the form's
 * fileFilters into named extension lists and the field's activeFilters into a list of names, then
 * sets the root directory. getFilterList later resolves the active names through getExtensions.
 * setValue only records the selected file, which getValueDisplay returns trimmed.
 */
using System;
using System.Collections.Generic;

namespace ElreTro
{
	public class FileBrowserElreTroField : ElreTroField
	{
        protected string                    m_sSelectedFile;
        protected string                    m_sCurrentFilter;
        protected string                    m_sRootDir;
        protected List<Object[]>            m_allFilters = new List<Object[]>();
        protected List<String>              m_filterList = new List<String>();
        
        public FileBrowserElreTroField(long iTemplateId, long iId, string sPrompt) 
            : base(iTemplateId, iId, sPrompt, false)
        {
        }

        public override String getValueDisplay()
        {
            if (!string.IsNullOrEmpty(m_sSelectedFile))
            {
                return m_sSelectedFile.Trim();
            }
            else
            {
                return "";
            }
        }

        public override void initialize() 
        {
            base.initialize();
            // Entries are split on '~'; each entry is a name, a ';', then extensions split on '|'.
            // Each entry needs the ';' and no empty extension. Example: "Images;jpg|.png~Text;txt"
            // gives Images → [".jpg", ".png"] and Text → [".txt"].
            String formFilter = m_form.getAttribute("fileFilters");
            if (!string.IsNullOrEmpty(formFilter)) 
            {
                foreach (string extensionSet in formFilter.Split(new char[] { '~' }))
                {
                    string[] nameExtensions = extensionSet.Split(new char[] { ';' });
                    string name = nameExtensions[0];
                    string[] extensions = nameExtensions[1].Split(new char[] { '|' });
                    for (int i = 0; i < extensions.Length; i++) 
                    {
                        string ext = extensions[i];
                        if (ext[0] != '.') 
                        {
                            ext = "." + ext;
                        }
                        extensions[i] = ext;
                    }
                    Object[] definition = { name, extensions };
                    m_allFilters.Add(definition);
                }
            }
            
            // activeFilters is a '|'-separated list of filter names, kept in the given order.
            String actFilters = getAttribute("activeFilters");
            if (!string.IsNullOrEmpty(actFilters)) 
            {
                String[] filters = actFilters.Split(new char[] { '|' });
                for (int j = 0; j < filters.Length; j++) 
                {
                    m_filterList.Add(filters[j]);
                } 
            } 
            
            // Defaults to "/" when the attribute is missing or empty.
            m_sRootDir = getAttribute("rootDir");
            if (string.IsNullOrEmpty(m_sRootDir)) 
            {
                m_sRootDir = "/";
            }
        }

        /// <summary>
        /// The extensions of every active filter that has a definition.
        /// </summary>
        public List<String> getFilterList() 
        {
            // Keeps the active order and any duplicates, and skips names with no definition. With
            // the example filters and activeFilters "Text|Images", the result is [".txt", ".jpg",
            // ".png"].
            List<String> extensions = new List<String>();
            for (int i = 0; i < m_filterList.Count; i++)
            {
                String filter = m_filterList[i];
            
                String[] possibleExtensions = getExtensions(filter);
                if (possibleExtensions != null)
                {
                    extensions.AddRange(possibleExtensions);
                }
            }    
            return extensions;
        }

        /// <summary>
        /// Returns the first definition with a matching name, or null if none matches; the array
        /// returned is the one stored in m_allFilters.
        /// </summary>
        public String[] getExtensions(String sFilterName) 
        {
            String[] extensions = null;
            for (int i = 0; i < m_allFilters.Count; i++)
            {
                Object[] filterDefinition = m_allFilters[i];
                if (filterDefinition[0].Equals(sFilterName))
                {
                    extensions = (String[]) filterDefinition[1];
                    break;
                }
            }
            return extensions;
        }

        /// <summary>
        /// Does not call the base setValue, so only m_sSelectedFile changes.
        /// </summary>
        public override void setValue(String sValue, Boolean bValueFromUI)
        {
            m_sSelectedFile = sValue;
        }
	}
}
