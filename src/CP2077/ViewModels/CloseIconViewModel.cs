namespace Garnorex.Reporter.CP2077.ViewModels
{
    /// <summary>
    /// The ChromeClose glyph, U+E8BB.
    /// </summary>
    internal class CloseIconViewModel : IIconGlyphViewModel
    {
        public string Glyph => "\uE8BB";
    }
}
