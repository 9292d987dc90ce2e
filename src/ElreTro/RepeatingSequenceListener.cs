using System;

namespace ElreTro
{
    // listeners implementing this interface will be called after the changes they make to this RepeatingSequence will have been saved
    public interface RepeatingSequenceListener {
        /// <summary>
        /// Called once the listener's changes are saved; the second argument carries the saved
        /// values as a string.
        /// </summary>
        void valuesSaved(RepeatingSequence repeatingSequence, String sSavedValues);
    }
}
