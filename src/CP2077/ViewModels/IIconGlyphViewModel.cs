namespace Garnorex.Reporter.CP2077.ViewModels
{
    /// <summary>
    /// One glyph of the Segoe MDL2 Assets font, as the text that shows it.
    /// </summary>
    public interface IIconGlyphViewModel
    {
        string Glyph { get; }
    }
}
