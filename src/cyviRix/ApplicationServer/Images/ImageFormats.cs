namespace cyviRix.ApplicationServer.Images
{
    /// <summary>File formats of a PrmImage; None leaves the choice to the image (JPEG when written).</summary>
    public enum ImageFormats
    {
        None,
        Jpeg,
        Png,
        Bmp,
        Gif,
        Tiff
    }
}
