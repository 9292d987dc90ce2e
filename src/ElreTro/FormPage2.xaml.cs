namespace ElreTro
{
    /// <summary>
    /// The same form page as FormPage: a form loaded from a form page goes to the other type,
    /// so the frame always navigates to a new page (ElreTroForm.OnFormLoadDone).
    /// </summary>
    public sealed partial class FormPage2 : FormPageBase
    {
        public FormPage2()
        {
            this.InitializeComponent();
        }
    }
}
