/*
 * Replaces the standard message box with a window that has an optional icon and three reusable
 * buttons. Show builds the window, runs it modally and returns the result of the clicked button,
 * or defaultResult when the window closes without a button. The constructor sets the text and icon
 * and then InitButtons relabels and hides buttons according to MessageBoxButton; Button_Click maps
 * the clicked button to a MessageBoxResult and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using vsmPanel.Properties;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace vsmPanel.Presentation.Dialogs
{
    public partial class VsmMessageBox : Window
    {
        #region Static Methods
        public static MessageBoxResult Show(Window owner, string message, string caption = "",
            MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None, WindowStartupLocation startupLocation = WindowStartupLocation.CenterOwner)
        {
            var msgBox = new VsmMessageBox(owner, message, caption, buttons, icon, defaultResult);
            msgBox.WindowStartupLocation = startupLocation;

            // Button_Click always sets DialogResult to true, so false here means the window was
            // closed another way, such as from its title bar.
            if (msgBox.ShowDialog().Value)
                return msgBox.Result;

            return defaultResult;
        }
        #endregion

        #region members
        /// <summary>
        /// Several MessageBoxImage members share a value (Error, Hand and Stop; Warning and
        /// Exclamation; Information and Asterisk), so ToString may return any alias; every alias is
        /// a key so the lookup succeeds either way.
        /// </summary>
        private Dictionary<string, string> _iconNames = new()
            {
                {"Error",       "Error"      },
                {"Hand",        "Error"      },
                {"Stop",        "Error"      },
                {"Question",    "Question"   },
                {"Exclamation", "Warning"    },
                {"Warning",     "Warning"    },
                {"Information", "Information"},
                {"Asterisk",    "Information"}
             };
        #endregion

        #region Constructors
        public VsmMessageBox(Window owner, string message, string caption,
            MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            InitializeComponent();

            Title = caption;
            Owner = owner;
            text.Text = message;
            // Without an icon the image is collapsed so it takes no space in the layout.
            if (icon != MessageBoxImage.None)
            {
                image.Source = new BitmapImage(GetIconUri(icon));
            }
            else
                image.Visibility = Visibility.Collapsed;

            // Buttons must be set before InitButtons, which switches on it.
            Buttons = buttons;
            InitButtons();

            // All three buttons share one handler, which tells them apart by the event source.
            yes_button.Click += Button_Click;
            no_button.Click += Button_Click;
            cancel_button.Click += Button_Click;

        }
        #endregion

        #region Properties

        public MessageBoxResult Result { get; private set; }
        public MessageBoxButton Buttons { get; private set; }
        #endregion

        #region Methods
        private Uri GetIconUri(MessageBoxImage mbi)
        {
            // The mapped name selects a 48-pixel PNG in Resources/Icons; Exclamation, for example,
            // maps to Warning and loads Warning48.png. A name missing from the dictionary throws
            // KeyNotFoundException.
            return new Uri(string.Format("pack://application:,,,/Resources/Icons/{0}48.png", _iconNames[mbi.ToString()]),
                UriKind.Absolute);
        }

        /// <summary>
        /// Every label starts as yes, no and cancel, and OK and OKCancel then relabel the first
        /// button as OK. An unrecognised value shows only cancel, hiding the other two while still
        /// reserving their space.
        /// </summary>
        private void InitButtons()
        {
            yes_button.Content = Properties.Resources.button_text_yes;
            no_button.Content = Properties.Resources.button_text_no;
            cancel_button.Content = Properties.Resources.button_text_cancel;

            switch (Buttons)
            {
                case MessageBoxButton.OK:
                    yes_button.Content = Properties.Resources.button_text_ok;
                    cancel_button.Visibility = Visibility.Collapsed;
                    no_button.Visibility = Visibility.Collapsed;
                    break;

                case MessageBoxButton.OKCancel:
                    yes_button.Content = Properties.Resources.button_text_ok;
                    cancel_button.Visibility = Visibility.Visible;
                    no_button.Visibility = Visibility.Collapsed;
                    break;

                case MessageBoxButton.YesNoCancel:
                    cancel_button.Visibility = Visibility.Visible;
                    no_button.Visibility = Visibility.Visible;
                    break;

                case MessageBoxButton.YesNo:
                    cancel_button.Visibility = Visibility.Collapsed;
                    no_button.Visibility = Visibility.Visible;
                    break;

                default:
                    yes_button.Visibility = Visibility.Hidden;
                    no_button.Visibility = Visibility.Hidden;
                    cancel_button.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// The first button yields OK for OK and OKCancel and Yes otherwise; the second yields No
        /// for YesNo and YesNoCancel and Cancel otherwise; the third always yields Cancel. A source
        /// matching none leaves Result at None, and the window still closes with a true result.
        /// </summary>
        private void Button_Click(object o, RoutedEventArgs e)
        {
            if (e.Source == yes_button)
            {
                if (Buttons == MessageBoxButton.OK || Buttons == MessageBoxButton.OKCancel)
                    Result = MessageBoxResult.OK;
                else
                    Result = MessageBoxResult.Yes;
            }
            else if (e.Source == no_button)
            {
                if (Buttons == MessageBoxButton.YesNo || Buttons == MessageBoxButton.YesNoCancel)
                    Result = MessageBoxResult.No;
                else
                    Result = MessageBoxResult.Cancel;
            }
            else if (e.Source == cancel_button)
            {
                Result = MessageBoxResult.Cancel;
            }

            this.DialogResult = true;
        }

        #endregion
    }
}
