/*
 * Contract with write-only Width and Height and a CameFromSettings(bool) call.
 */
namespace ElreTro
{
    internal interface IFlyoutPane
    {
        double Width { set; }
        double Height { set; }
        void CameFromSettings(bool bCameFromSettings);
    }
}
