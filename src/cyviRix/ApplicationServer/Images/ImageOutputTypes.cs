namespace cyviRix.ApplicationServer.Images
{
    /// <summary>The colours an image is written with: as it is, in grey, or black and white.</summary>
    public enum ImageOutputTypes
    {
        None,
        Gray,
        Monochrome
    }
}
