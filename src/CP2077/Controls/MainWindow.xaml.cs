/*
 * Handles left-button presses for a window's own title bar and buttons. Pressing the title bar
 * drags the window, and the minimize and close elements act on the press rather than on a click.
 */
using System.Windows;
using System.Windows.Input;

namespace Garnorex.Reporter.CP2077.Controls
{
    internal partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void WindowTitleBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void WindowMinimizeBtn_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void WindowCloseBtn_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
