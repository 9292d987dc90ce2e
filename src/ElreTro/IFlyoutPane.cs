namespace ElreTro
{
    internal interface IFlyoutPane
    {
        double Width { get; set; }
        double Height { get; set; }
        /// <summary>
        /// Tells the pane whether it was opened from settings.
        /// </summary>
        void CameFromSettings(bool bCameFromSettings);
    }
}
