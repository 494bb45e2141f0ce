/*
 * Parameterless callback type for a send click, returning nothing.
 */
namespace Garnorex.Reporter.CP2077.ViewModels
{
    internal delegate void OnSendClickDelegate();
}
