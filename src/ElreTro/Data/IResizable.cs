/*
 * Declares action kinds, with None first, and a contract exposing settable row span, column span
 * and unit height.
 */
namespace ElreTro.Data
{
    public enum ActionType
    {
        None,
        Store,
        Events,
        Word,
        NewsXbox,
        NewsSurface,
        NewsOffice,
        NewsWindows
    }

    public interface IResizable
    {
        int RowSpan { get; set; }
        int ColumnSpan { get; set; }
        int UnitHeight { get; set; }
    }
}
