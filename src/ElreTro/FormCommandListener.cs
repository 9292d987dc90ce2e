/*
 * Callback given a form plus its current and next groups; returns a bool.
 */
namespace ElreTro
{
    public interface FormCommandListener
    {
        bool handleNext(ElreTroForm form, ElreTroFieldGroup currentGroup, ElreTroFieldGroup nextGroup);
    }
}
