/*
 * Represents an image field that records a file id and a local path. It ignores setValue, so
 * nothing is cached, and its display value is null. As a result getValue returns null, and
 * validate treats the field as empty, failing whenever it is required and visible.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace ElreTro
{
    public class ImageElreTroField : ElreTroField
    {
        protected String m_LocalPath;
        protected String m_FileId;

        public ImageElreTroField(long iTemplateId, long iId, String sPrompt, bool isRequired)
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
        }

        public override void initialize()
        {
            base.initialize();
        }

       

        public override void setValue(String sValue, Boolean bValueFromUI)
        {
        }

        public override String getValueDisplay()
        {
            return (null);
        }

        public void setFileId(string FileId)
        {
            m_FileId = FileId;
        }
        public void setLocalPath(String Path)
        {
            m_LocalPath = Path;
        }
    }
}
