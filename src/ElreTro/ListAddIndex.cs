using SQLite;


namespace ElreTro
{
    /// <summary>
    /// An entry the user added to a list field (or a Note field's history). Temporary entries
    /// belong to the form being filled until it is submitted.
    /// </summary>
    public class ListAddIndex
    {
        public ListAddIndex()
        {
        }

        [PrimaryKey, AutoIncrement, Indexed]
        public int m_ItemId { get; set; }

        public long FormId { get; set; }
        public long TemplateId { get; set; }
        public long FieldId { get; set; }
        public string SetKey { get; set; }
        public string Add_Id { get; set; }
        public string Add_value { get; set; }
        public bool bTemporary { get; set; }
        public string RepeatingSequenceXML { get; set; }
    }
}
