/*
 * One stored value per field key, which is the table's primary key.
 */
using SQLite;


namespace ElreTro
{
    public class LastFieldValueIndex
    {
        public LastFieldValueIndex()
        {
        }

        [PrimaryKey, Indexed]
        public string field_key { get; set; }


        public string field_value { get; set; }

    }
}
