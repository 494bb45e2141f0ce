using Garnorex.Reporter.CP2077.Preparation;

namespace Garnorex.Reporter.CP2077.ViewModels
{
    /// <summary>
    /// Offers the report and passes the send and dismiss clicks on to their delegates.
    /// </summary>
    internal class SendViewModel
    {
        private readonly OnSendClickDelegate _onSendClick;
        private readonly OnDismissClickDelegate _onDismissClick;

        public SendViewModel(Report report, OnSendClickDelegate onSendClick, OnDismissClickDelegate onDismissClick)
        {
            Report = report;
            _onSendClick = onSendClick;
            _onDismissClick = onDismissClick;
        }

        public Report Report { get; }

        public void OnSendClick()
        {
            _onSendClick();
        }

        public void OnDismissClick()
        {
            _onDismissClick();
        }
    }
}
