namespace Garnorex.Reporter.CP2077.ViewModels
{
    /// <summary>
    /// Passes the dismissal of the thank-you view on to its delegate.
    /// </summary>
    internal class ThankYouViewModel
    {
        private readonly ThankYouViewOnDismiss _onDismiss;

        public ThankYouViewModel(ThankYouViewOnDismiss onDismiss)
        {
            _onDismiss = onDismiss;
        }

        public void OnDismiss()
        {
            _onDismiss();
        }
    }
}
