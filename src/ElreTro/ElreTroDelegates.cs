using System;

namespace ElreTro
{
    // This interface for UI elements that can appear on the screen
    public interface WinRTElreTroField
    {
        /// <summary>
        /// The flag asks for a view that fills its column.
        /// </summary>
        Windows.UI.Xaml.FrameworkElement getView(bool bFillColumn);
        /// <summary>
        /// Detaches the view from its visual parent so it can be placed under a different one.
        /// </summary>
        void detachFromVisualParent();
    }

    /// <summary>
    /// One delegate both shows and hides the wait screen; the message goes with it.
    /// </summary>
    public delegate void ShowWaitScreenType(String Message, bool bShow);
    public delegate void ShowHideField(bool bShow);
    public delegate void ShowHideGroup(bool bShow);
    public delegate void UpdateUIForListSelection(ElreTroField Field);
}
