namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// Makes the text control that documents are built in (on the server: PrmServerTextControl).
    /// </summary>
    public interface ITextControlFactory
    {
        global::FrameworkBO.FormattingTemplates.ITextControl Create();
    }
}
