namespace Garnorex.Reporter.CP2077.ViewModels
{
    /// <summary>
    /// The ChromeMinimize glyph, U+E921.
    /// </summary>
    internal class MinimizeIconViewModel : IIconGlyphViewModel
    {
        public string Glyph => "\uE921";
    }
}
