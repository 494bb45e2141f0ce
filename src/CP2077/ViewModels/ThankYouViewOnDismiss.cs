/*
 * Parameterless callback type for dismissing the thank-you view, returning nothing.
 */
namespace Garnorex.Reporter.CP2077.ViewModels
{
    internal delegate void ThankYouViewOnDismiss();
}
