/*
 * Describes one queued submission in the outbox table: the submission XML, target URL, display
 * name, start and end times, user id, a diagnostic flag and a per-item GUID. It has three
 * constructors. The parameterless one serves row loading. One builds the item from an ElreTroForm.
 * One takes values that are already prepared. OutboxStatusStore keeps the twenty newest outbox
 * status messages in amc_outbox_status.
 */
using System;

namespace ElreTro
{
    public class OutboxItem
    {
        [SQLite.AutoIncrement, SQLite.Indexed, SQLite.PrimaryKey]
        public int m_ItemId { get; set; }

        public string m_sSubmissionXml { get; set; }
        public string m_sUrl { get; set; }
        public string m_Name { get; set; }
        public DateTime m_StartTime { get; set; }
        public DateTime m_EndTime { get; set; }
        public string m_UserID { get; set; }
        /// <summary>
        /// Diagnostic items are left out of OutboxStore's form count and its display list.
        /// </summary>
        public bool m_bDiagnosticItem { get; set; }
        public string m_SubmissionGuid { get; set; }
        public string m_SubmissionAttributes { get; set; }

        public OutboxItem()
        {
            // sqlite-net uses this constructor when loading rows and then overwrites these times
            // with the stored values.
            m_StartTime = DateTime.Now;
            m_EndTime = DateTime.Now;
        }

        public OutboxItem(ElreTroForm form, string UserID)
        {
            // The GUID is created first because it is passed into GetSubmissionXml.
            m_SubmissionGuid = Guid.NewGuid().ToString();
            setName(form.getTitle());
            setSubmissionXml(form.GetSubmissionXml(m_SubmissionGuid));
            setUrl(form.getSubmissionUrl());
            setStartTime(form.getStartTime());
            setEndTime(form.getEndTime());
            setUserID(UserID);
        }

        /// <summary>
        /// Works like the form constructor, but the XML is already built, so the new GUID is not
        /// passed into it.
        /// </summary>
        public OutboxItem(string FormXML, string FormName, string SubmissionUrl, DateTime StartTime, DateTime EndTime, string UserID)
        {
            m_SubmissionGuid = Guid.NewGuid().ToString();
            setName(FormName);
            setSubmissionXml(FormXML);
            setUrl(SubmissionUrl);
            setStartTime(StartTime);
            setEndTime(EndTime);
            setUserID(UserID);
        }

        public string getUserID()
        {
            // A null user id reads back as an empty string. The other getters return their fields
            // as stored, including null.
            if (m_UserID != null)
                return m_UserID;
            return "";
        }

        public void setUserID(string UserID)
        {
            m_UserID = UserID;
        }

        public bool IsDiagnosticItem()
        {
            return m_bDiagnosticItem;
        }

        public void setDiagnosticItem(bool bSet)
        {
            m_bDiagnosticItem = bSet;
        }

        public string getSubmissionXml()
        {
            return m_sSubmissionXml;
        }

        public void setSubmissionXml(string submissionXml)
        {
            m_sSubmissionXml = submissionXml;
        }

        public string getUrl()
        {
            return m_sUrl;
        }

        public void setUrl(string url)
        {
            m_sUrl = url;
        }

        public string getName()
        {
            return m_Name;
        }

        public void setName(string Name)
        {
            m_Name = Name;
        }

        public DateTime getStartTime()
        {
            return m_StartTime;
        }

        public void setStartTime(DateTime startTime)
        {
            m_StartTime = startTime;
        }


        public DateTime getEndTime()
        {
            return m_EndTime;
        }

        public void setEndTime(DateTime endTime)
        {
            m_EndTime = endTime;
        }
    }

    public class OutboxStatusItem : StatusItem
    { }

    public class OutboxStatusStore : StatusStore<OutboxStatusItem>
    {
        /// <summary>
        /// Uses the table amc_outbox_status, and each add beyond 20 rows evicts the oldest row.
        /// </summary>
        public OutboxStatusStore() : base("outbox", 20)
        {
        }
    }

}
