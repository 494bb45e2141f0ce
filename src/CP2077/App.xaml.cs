namespace Garnorex.Reporter.CP2077 {
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Windows;

    using Logging;

    using Garnorex.Reporter.CP2077.Cleanup;
    using Garnorex.Reporter.CP2077.Controls;
    using Garnorex.Reporter.CP2077.Preparation;
    using Garnorex.Reporter.CP2077.Upload;
    using Garnorex.Reporter.CP2077.ViewModels;

    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    internal partial class App {
        #region Static Fields

        private static readonly Logger Logger = LogManager.GetLogger(typeof(App));

        #endregion

        #region Fields

        private MainWindow mainWindow;

        private Report report;

        #endregion

        #region Methods

        /// <summary>
        ///     The app_ on startup.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void App_OnStartup(object sender, StartupEventArgs e) {
            // Assignment replaces the protocol set, so every HTTPS connection in this process, the
            // upload included, uses TLS 1.2 only.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            const string prefix = "--culture=";

            // Only the first --culture= argument counts, and the prefix match is ordinal and
            // therefore case-sensitive.
            var givenCulture = e.Args.FirstOrDefault(
                arg => arg.StartsWith(prefix, StringComparison.Ordinal));

            if (givenCulture != null) {
                // An unknown culture name throws here, outside any try block, so startup fails
                // before a report is built.
                var cultureInfo = new System.Globalization.CultureInfo(givenCulture.Substring(prefix.Length));

                // Set on the UI thread before any window exists, so the views are created under
                // this culture.
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
            }

            Logger.Info(
                $"Crash Reporter launched. CurrentCulture: {Thread.CurrentThread.CurrentCulture.Name}, CurrentUICulture: {Thread.CurrentThread.CurrentUICulture.Name}.");

            // The "--ty-screen" parameter can be used to cause the thank-you screen to be shown for debugging purposes
            const string secondScreenArg = "--ty-screen";
            var startOnSecondScreen = e.Args.Any(arg => arg == secondScreenArg);

            // The "--non-interactive" parameter can be used to send the report file immediately, without confirmation,
            // and close the app immediately after.
            const string nonInteractiveArg = "--non-interactive";
            var nonInteractive = e.Args.Any(arg => arg == nonInteractiveArg);

            // A cleanup failure is only logged, and a report is still built and offered.
            try {
                OldReportCleaner.Clean();
            }
            catch (Exception ex) {
                Logger.Error(ex, "An exception has been thrown on report cleanup.");
            }

            try {
                var locator = new CrashDataLocator();

                this.report = ReportCreator.Create(locator);
            }
            catch (Exception ex) {
                // If Report creation fails, continuing at all is pointless, so log and exit
                Logger.Error(ex, "Could not create report.");

                // Exit code 1 signals failure; Environment.Exit ends the process, so no window is
                // ever shown.
                Environment.Exit(1);
                return;
            }

            if (nonInteractive) {
                Logger.Info("Running non-interactively.");
                
                try {
                    // Send data
                    PreSignedUploadRequestServiceOptions uploadRequestServiceOptions = new PreSignedUploadRequestServiceOptions();
                    IPreSignedUploadRequestService uploadRequestService = new PreSignedUploadRequestService(uploadRequestServiceOptions);
                    ReportSender.SendReport(report, uploadRequestService);

                    // Exit code 0 only after SendReport returns without throwing; this mode never
                    // creates a window.
                    Environment.Exit(0);
                }
                catch (Exception ex) {
                    // If sending fails, there is nothing left to do, so log and exit
                    Logger.Error(ex, "Could not send report.");

                    Environment.Exit(1);
                }
            }
            else {
                this.mainWindow = new MainWindow();
                var vm = new MainWindowViewModel { CurrentView = new SendViewModel(report, this.OnSendClick, this.OnDismissClick) };

                // The no-op callback leaves the thank-you screen's action doing nothing, and the
                // report is never sent.
                if (startOnSecondScreen) {
                    vm.CurrentView = new ThankYouViewModel(() => { });
                }

                this.mainWindow.DataContext = vm;
                this.MainWindow = this.mainWindow;
                this.mainWindow.Show();
            }
        }

        /// <summary>
        ///     The on dismiss click.
        /// </summary>
        private void OnDismissClick() {
            this.mainWindow.Close();
        }

        /// <summary>
        ///     The on send click.
        /// </summary>
        private void OnSendClick() {
            // The upload runs off the UI thread so the thank-you screen appears at once.
            var worker = new BackgroundWorker();
            var doneEvent = new AutoResetEvent(false);
            worker.DoWork += (o, args) => {
                try {
                    // Send data
                    PreSignedUploadRequestServiceOptions uploadRequestServiceOptions = new PreSignedUploadRequestServiceOptions();
                    IPreSignedUploadRequestService uploadRequestService = new PreSignedUploadRequestService(uploadRequestServiceOptions);
                    ReportSender.SendReport(report, uploadRequestService);
                }
                catch (Exception ex) {
                    // It's not THAT important if this fails,
                    // so log it but otherwise ignore completely.
                    Logger.Error(ex, "Could not send report.");
                }
                finally {
                    // Set in finally so the wait in the thank-you callback is released whether or
                    // not sending fails.
                    doneEvent.Set();
                }
            };

            worker.RunWorkerAsync();
            this.mainWindow.DataContext = new MainWindowViewModel {
                CurrentView = new ThankYouViewModel(() => {
                    this.mainWindow.Hide();
                    // Blocks the UI thread, with no timeout, until the upload ends; hiding first
                    // keeps the frozen window out of sight.
                    doneEvent.WaitOne();

                    this.OnDismissClick();
                })
            };
        }
        #endregion
    }
}
