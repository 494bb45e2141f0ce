namespace Garnorex.Reporter.CP2077.ViewModels
{
    /// <summary>
    /// Shows no glyph.
    /// </summary>
    internal class EmptyIconViewModel : IIconGlyphViewModel
    {
        public string Glyph => string.Empty;
    }
}
