namespace Garnorex.Reporter.CP2077.ViewModels
{
    /// <summary>
    /// The CheckboxComposite glyph, U+E73A.
    /// </summary>
    internal class ConfirmIconViewModel : IIconGlyphViewModel
    {
        public string Glyph => "\uE73A";
    }
}
