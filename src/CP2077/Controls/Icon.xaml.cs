/*
 * Defines the glyphs an icon control can show and the control that turns its IconSymbol dependency
 * property into a glyph view model. Setting IconSymbol runs a change callback that builds a new
 * glyph view model for the chosen symbol and stores it on the control's ViewModel. The displayed
 * glyph depends on that ViewModel. TextAlignment is a plain dependency property that defaults to
 * centred.
 */
using System;
using System.Windows;

namespace Garnorex.Reporter.CP2077.Controls
{
    internal enum IconSymbol
    {
        Empty,
        Warning,
        ChromeMinimize,
        ChromeClose,
        CheckboxComposite
    }

    internal partial class Icon
    {
        /// <summary>
        /// WPF runs this callback only when the value actually changes, so an icon left at the
        /// default Empty never enters it. The constructor seeds the Empty glyph for that case.
        /// </summary>
        public static readonly DependencyProperty IconSymbolProperty = DependencyProperty.Register(
            nameof(IconSymbol),
            typeof(IconSymbol),
            typeof(Icon),
            new PropertyMetadata(IconSymbol.Empty, (o, args) =>
            {
                var icon = (Icon) o;
                var iconEnum = (IconSymbol) args.NewValue;

                ViewModels.IIconGlyphViewModel iconViewModel;
                switch (iconEnum)
                {
                    case IconSymbol.Empty:
                        iconViewModel = new ViewModels.EmptyIconViewModel();
                        break;
                    case IconSymbol.Warning:
                        iconViewModel = new ViewModels.WarningIconViewModel();
                        break;
                    case IconSymbol.ChromeMinimize:
                        iconViewModel = new ViewModels.MinimizeIconViewModel();
                        break;
                    case IconSymbol.ChromeClose:
                        iconViewModel = new ViewModels.CloseIconViewModel();
                        break;
                    case IconSymbol.CheckboxComposite:
                        iconViewModel = new ViewModels.ConfirmIconViewModel();
                        break;
                    default:
                        // A value outside the enum, such as one cast from an integer, throws here.
                        throw new ArgumentOutOfRangeException(nameof(iconEnum), iconEnum, null);
                }

                icon.ViewModel.Icon = iconViewModel;
            }));

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
            nameof(TextAlignment),
            typeof(TextAlignment),
            typeof(Icon),
            new PropertyMetadata(TextAlignment.Center));

        public Icon()
        {
            // ViewModel has no setter, so this instance is the one the change callback updates for
            // the control's whole life.
            ViewModel = new ViewModels.IconViewModel
            {
                Icon = new ViewModels.EmptyIconViewModel()
            };

            InitializeComponent();
        }

        public ViewModels.IconViewModel ViewModel { get; }

        public IconSymbol IconSymbol
        {
            get => (IconSymbol) GetValue(IconSymbolProperty);
            set => SetValue(IconSymbolProperty, value);
        }

        public TextAlignment TextAlignment
        {
            get => (TextAlignment) GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }
    }
}
