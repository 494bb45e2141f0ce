namespace Garnorex.Reporter.CP2077.ViewModels
{
    /// <summary>
    /// MainWindow shows CurrentView through the template of its type.
    /// </summary>
    internal class MainWindowViewModel
    {
        public object CurrentView { get; set; }
    }
}
