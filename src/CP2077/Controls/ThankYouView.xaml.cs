/*
 * Code-behind for the thank-you view, which passes a left-button press on its dismiss element to
 * the ThankYouViewModel in its DataContext.
 */
using System.Windows;
using System.Windows.Input;
using Garnorex.Reporter.CP2077.ViewModels;

namespace Garnorex.Reporter.CP2077.Controls
{
    internal partial class ThankYouView
    {
        public ThankYouView()
        {
            InitializeComponent();
        }

        internal ThankYouViewModel ViewModel => DataContext as ThankYouViewModel;

        private void BtnDismiss_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.OnDismiss();
        }
    }
}
