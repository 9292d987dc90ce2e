/*
 * Builds one database row describing a downloaded form from its XML element. Title, description,
 * flags, expiry and selection keys go into their own columns, and the whole element is kept as
 * text. New data comes in through the XML constructor; the parameterless one lets the SQLite
 * library create rows when reading. isExpired uses only the stored expiry, so it depends on the
 * constructor or a loaded row having set it.
 */
using System;
using System.Linq;

using System.Xml.Linq;
using SQLite;

namespace ElreTro
{
    public class FormIndex
    {
        public FormIndex()
        { // this satisfies the Insert
        }

        private string CreateGlobalValueIdsString (XElement FormElement) 
        {
            string globalValueIds = "";
            foreach (var xSectionOrForm in FormElement.Elements ("Section").DefaultIfEmpty(FormElement)) {
				foreach (XElement xGroupOrPage in xSectionOrForm.Elements ("Group").Union(xSectionOrForm.Elements("Page"))) {
					if (xGroupOrPage != null) {
						foreach (XElement xField in xGroupOrPage.Elements ("Field")) {
							if (xField != null) {
								
								string SetId = (string) xField.Attribute ("choiceSetSelectionKey");
								
								
								if (!string.IsNullOrEmpty (SetId)) {
									if (globalValueIds.Length > 0) {
										globalValueIds += ";";
									}
									globalValueIds += SetId;
								}
								
								
							}
						}
					}
				}
			}
			return globalValueIds;
		}




        /// <summary>
        /// Missing attributes leave strings null. For example, a form with no displayContexts gets
        /// both context flags false, while one with displayContexts "main;appBar" gets both true.
        /// </summary>
        public FormIndex(XElement Element, int FormId)
        {
            this.Id = FormId;
            this.Title = (string)Element.Attribute("title");
            // Takes the first Description element anywhere below the form in document order, not
            // only a direct child.
            var descriptionElement = Element.Descendants().Where(Descendant => Descendant.Name == "Description").FirstOrDefault();
            if (descriptionElement != null)
            {
                this.Description = descriptionElement.Value.Trim();
            }
            this.Command = (string)Element.Attribute("command");
            this.LastUpdate = (string)Element.Attribute("lastUpdate");

            var displayContexts = (string) Element.Attribute ("displayContexts");
            
            if (displayContexts != null) { 
                // Tokens must match exactly, so "Main", or " main" with a leading space, would not
                // set the flag.
                string[] contextList = displayContexts.Split (';');
                bMainPageForm = contextList.Contains("main");
                bAppBarForm = contextList.Contains("appBar");
            } 

            BoolString isHidden = (BoolString)(string)Element.Attribute("isHidden");
            // When the conversion yields null, hidden defaults to false, whereas front loading,
            // single page and submit below default to true.
            this.bHidden = isHidden == null ? false : (bool)isHidden;
            BoolString frontLoad = (BoolString)(string)Element.Attribute("frontLoad");
            this.bFrontLoaded = frontLoad == null ? true : (bool)frontLoad;
            BoolString isSinglePage = (BoolString)(string)Element.Attribute("isSinglePage");
            this.bSinglePage = isSinglePage == null ? true : (bool)isSinglePage;
            BoolString allowSubmit = (BoolString)(string)Element.Attribute("allowSubmit");
            this.bAllowSubmit = allowSubmit == null ? true : (bool)allowSubmit;
            var expirationDate = (string)Element.Attribute("expirationDate");
            if (expirationDate != null)
            {
                this.ExpirationDate = DateUtils.parseDateString(expirationDate); 
            }
            else
            {
                this.ExpirationDate = null;
            }
            
            
            this.SelectionKeyList = (string)Element.Attribute("choiceSetSelectionKeys");

            // The full element is stored so the complete form can be read back later without
            // relying on the other columns.
            this.FormXml = Element.ToString();
        }

        public bool isExpired()
        {
            // No expiry date means the form never expires; a date equal to the current local time
            // already counts as expired.
            if (ExpirationDate.HasValue)
            {
              return (DateTime)ExpirationDate <= DateTime.Now;
            }
            return false;
        }

        public int Id { get; set; }

        /// <summary>
        /// SQLite assigns this key on insert. The form's own identifier is Id, which is not a key,
        /// and GetCrossReferenceList orders by this column.
        /// </summary>
        [AutoIncrement, PrimaryKey, Indexed]
        public int Index { get; set; }
        public string FormXml { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Command { get; set; }
        public string LastUpdate { get; set; }
        public bool bHidden { get; set; }
        public bool bAppBarForm { get; set; }
        public bool bMainPageForm { get; set; }
        public bool bSinglePage { get; set; }
        public bool bFrontLoaded { get; set; }
        public bool bAllowSubmit { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string SelectionKeyList { get; set; } 

    }
}
