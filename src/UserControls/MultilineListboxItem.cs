namespace UserControls
{
    /// <summary>
    /// One list entry: Original is the entry as the field gave it, Title and SubTitle its two
    /// display lines.
    /// </summary>
    public class MultilineListboxItem
    {
        public string Original { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }

        public override string ToString()
        {
            return Original;
        }
    }
}
