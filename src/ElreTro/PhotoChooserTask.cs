/*
 * Declares PhotoChooserTask, a class with only an empty public constructor.
 */
namespace ElreTro
{
    public class PhotoChooserTask
    {
        public PhotoChooserTask() { }
    }
}
