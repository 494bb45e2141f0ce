namespace Garnorex.Reporter.CP2077.ViewModels
{
    /// <summary>
    /// The Warning glyph, U+E7BA.
    /// </summary>
    internal class WarningIconViewModel : IIconGlyphViewModel
    {
        public string Glyph => "\uE7BA";
    }
}
