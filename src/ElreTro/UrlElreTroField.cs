/*
 * Treats a link field's value as a clicked flag. setValue accepts yes or true, ignoring case and
 * surrounding spaces, and getValueDisplay reports Yes or No from that flag. initialize reads the
 * urlType attribute, and the label, file id and URL are each stored by a setter.
 */
using System;
using System.Windows;
using Windows.Storage;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage.Provider;
using Windows.UI.Xaml.Controls;
using Windows.Foundation;

namespace ElreTro
{
    public class UrlElreTroField : ElreTroField
    {
        protected bool m_wasClicked = false;
        protected string m_sUrl;
        protected string m_sUrlLabel;
        protected string m_sUrlType;
        protected string m_FileId;

      


        public UrlElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired)
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
        }

        public override void initialize()
        {
            base.initialize();
            m_sUrlType = getAttribute("urlType");
        }

        public override void setValue(string sValue, bool bValueFromUI)
        {
            // Any other text, or null, clears the flag; the given string itself is not stored.
            m_wasClicked = sValue != null && (sValue.Trim().ToLower().Equals("yes") || sValue.Trim().ToLower().Equals("true"));
            

        }

        public override string getValueDisplay()
        {
            if (!m_wasClicked)
            {
                return "No";
            }
            return "Yes";
        }


        public void setLabel(string Label)
        {
            m_sUrlLabel = Label;
        }

        public void setFileId(string FileId)
        {
            m_FileId = FileId;
        }

        public void setUrl(string Url)
        {
            m_sUrl = Url;
        }

    }

}
