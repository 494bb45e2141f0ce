/*
 * Holds an icon glyph view model that can be swapped at runtime, and raises PropertyChanged on
 * each assignment so bound views refresh.
 */
using System.ComponentModel;

namespace Garnorex.Reporter.CP2077.ViewModels {
    public class IconViewModel : INotifyPropertyChanged {
        private IIconGlyphViewModel _icon;

        public IIconGlyphViewModel Icon {
            get => _icon;
            // No equality check here, so reassigning the same glyph still raises a notification.
            set { _icon = value; OnPropertyChanged(nameof(Icon)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
