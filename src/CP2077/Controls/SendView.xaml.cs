/*
 * Code-behind for the send view. It forwards the report and dismiss buttons to the SendViewModel
 * in its DataContext and opens links through the shell.
 */
using System.Diagnostics;
using System.Windows;
using Garnorex.Reporter.CP2077.ViewModels;

namespace Garnorex.Reporter.CP2077.Controls
{
    internal partial class SendView
    {
        public SendView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is null when the DataContext is not a SendViewModel, so a SendViewModel must be set
        /// before any handler below runs.
        /// </summary>
        internal SendViewModel ViewModel => DataContext as SendViewModel;

        private void BtnReport_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.OnSendClick();
        }

        private void BtnDismiss_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.OnDismissClick();
        }

        private void WhatIsSentLink_OnClick(object sender, RoutedEventArgs e)
        {
            // Opens the report's crash directory in the shell so the user can see the files it
            // holds.
            Process.Start(ViewModel.Report.CrashDirectory.FullName);
        }

        private void PrivacyPolicyHyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(Properties.Resources.PrivacyPolicyUrl));
            e.Handled = true;
        }
    }
}
