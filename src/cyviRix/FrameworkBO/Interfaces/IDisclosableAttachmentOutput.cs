/*
 * Output for a disclosable attachment: its bytes, its file name with extension, and the extension
 * alone.
 */
namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IDisclosableAttachmentOutput
    {
        byte[] AttachmentBytes { get; }
        string FileNameWithExtension { get; }
        string FileExtension { get; }
    }
}
