/*
 * Exposes a converted attachment as raw bytes plus a file name that includes its extension.
 */
namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IConvertedAttachment
    {
        byte[] AttachmentBytes { get; }
        string FileNameWithExtension { get; }
    }
}
