/*
 * Drives an on-screen numeric keypad shared through one lazily created instance and attached to
 * one TextBox at a time. Open fills the sixteen key labels for the chosen layout, places the pad
 * just below a page item, makes it square, stores the target and submit callback, focuses the box,
 * selects its text and raises TargetChanged. The key handlers then edit the target's text around
 * its caret or selection. EnterClicked runs the stored callback and then Close, which clears the
 * target and callback, hides the pad and raises TargetChanged with null.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Controls;
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding
{
    public partial class NumPadViewModel : ObservableObject
    {
        /// <summary>
        /// Lower bound for the pad's width, which Open also copies into height; also the starting
        /// size before any Open.
        /// </summary>
        private const double MinSize = 200;

        /// <summary>
        /// Backing field for Instance, filled on the first read of that property.
        /// </summary>
        private static NumPadViewModel s_instance;

        /// <summary>
        /// Left and Top are set by Open from the page item's visual rectangle.
        /// </summary>
        [ObservableProperty]
        private double _left;

        [ObservableProperty]
        private double _top;

        [ObservableProperty]
        private double _width = MinSize;

        [ObservableProperty]
        private double _height = MinSize;

        /// <summary>
        /// In each key label name the first digit is the column and the second the row, both 0 to
        /// 3; Key30 is the top-right key.
        /// </summary>
        [ObservableProperty]
        private string _key00;

        [ObservableProperty]
        private string _key10;

        [ObservableProperty]
        private string _key20;

        [ObservableProperty]
        private string _key30;

        [ObservableProperty]
        private string _key01;

        [ObservableProperty]
        private string _key11;

        [ObservableProperty]
        private string _key21;

        [ObservableProperty]
        private string _key31;

        [ObservableProperty]
        private string _key02;

        [ObservableProperty]
        private string _key12;

        [ObservableProperty]
        private string _key22;

        [ObservableProperty]
        private string _key32;

        [ObservableProperty]
        private string _key03;

        [ObservableProperty]
        private string _key13;

        [ObservableProperty]
        private string _key23;

        [ObservableProperty]
        private string _key33;

        /// <summary>
        /// Set by Open, run by EnterClicked and cleared by Close.
        /// </summary>
        private Action _submitAction;

        private bool _show;

        private TextBox _target;

        /// <summary>
        /// Raised with the new target at the end of Open and with null in Close.
        /// </summary>
        public event Action<TextBox> TargetChanged;

        public static NumPadViewModel Instance
        {
            get
            {
                return s_instance ??= new NumPadViewModel();
            }
        }

        public bool Show
        {
            get { return _show; }
            private set { SetProperty(ref _show, value); }
        }

        public TextBox Target
        {
            get { return _target; }
            private set { SetProperty(ref _target, value); }
        }

        public void Open(PageItem pageItem, TextBox target, Action submitAction, Layout layout)
        {
            // Both layouts put Del in column 3 of rows 0 and 1 and Enter in column 3 of rows 2 and
            // 3. A layout value not handled here leaves the labels as they were.
            void SetKeyLayout(Layout c)
            {
                switch (c)
                {
                    case Layout.Calculator:
                        
                        Key00 = "7";
                        Key10 = "8";
                        Key20 = "9";
                        Key30 = "Del";
                        
                        Key01 = "4";
                        Key11 = "5";
                        Key21 = "6";
                        Key31 = "Del";

                        Key02 = "1";
                        Key12 = "2";
                        Key22 = "3";
                        Key32 = "Enter";
                        
                        Key03 = "+/-";
                        Key13 = "0";
                        Key23 = ".";
                        Key33 = "Enter";
                        break;

                    case Layout.Telephone:

                        Key00 = "1";
                        Key10 = "2";
                        Key20 = "3";
                        Key30 = "Del";

                        Key01 = "4";
                        Key11 = "5";
                        Key21 = "6";
                        Key31 = "Del";

                        Key02 = "7";
                        Key12 = "8";
                        Key22 = "9";
                        Key32 = "Enter";

                        Key03 = "*";
                        Key13 = "0/+";
                        Key23 = "#";
                        Key33 = "Enter";

                        break;
                }
            }

            SetKeyLayout(layout);

            // Top sits at the item's bottom edge. For example, a visual top of 100 and a height of
            // 30 give Top 130.
            Left = pageItem.VisualPosition.Left;
            Top = pageItem.VisualPosition.Top + pageItem.VisualPosition.Size.Height;

            // Width comes from Position, not VisualPosition, and is raised to at least 200. An
            // item width of 150 gives 200 and 320 gives 320, with the same value used for height.
            Width = Math.Max(MinSize, pageItem.Position.Size.Width);
            Height = Width;

            Show = true;
            
            // Target is assigned before the focus and select calls below because they read it.
            Target = target;

            _submitAction = submitAction;

            if (!Target.IsFocused)
            {
                Target.Focus();
            }

            TargetChanged?.Invoke(target);

            // Selecting all means the first key press replaces the whole existing text through
            // EnterText's selection branch.
            Target.SelectAll();
        }

        public void Close()
        {
            Target = null;
            _submitAction = null;
            Show = false;
            TargetChanged?.Invoke(null);
        }

        public void EnterText(string value)
        {
            if (Target is null) return;
            if (string.IsNullOrEmpty(value)) return;

            // Example: text "12", caret 1 and value "5" give "152" with the caret at 2.
            if (Target.SelectionLength == 0) // without selection
            {
                int index = Target.CaretIndex;
                Target.Text = Target.Text.Insert(index, value);
                Target.CaretIndex = index + 1;
            }
            else // with selection
            {
                Target.SelectedText = value;
                Target.CaretIndex = Target.CaretIndex + Target.SelectedText.Length;
                Target.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Selects the one character before the caret and passes value to EnterText, which replaces
        /// that character. For example, "120" with the caret at 3 and value "+" becomes "12+".
        /// </summary>
        public void ReplaceLastInput(string value)
        {
            Target.SelectionStart = Target.CaretIndex - 1;
            Target.SelectionLength = 1;
            EnterText(value);
        }

        public void EnterClicked()
        {
            // The callback runs before Close, because Close clears _submitAction.
            _submitAction?.Invoke();
            Close();
        }

        public void DeleteClicked()
        {
            if (Target is null) return;

            // Works like backspace. "123" with the caret at 3 becomes "12" with the caret at 2.
            // With no selection and the caret at 0, the else branch removes zero characters.
            if (Target.SelectionLength == 0 && Target.CaretIndex > 0) // without selection
            {
                int caretIndex = Target.CaretIndex;
                Target.Text = Target.Text.Remove(caretIndex - 1, 1);
                Target.CaretIndex = caretIndex - 1;
            }
            else // with selection
            {
                // The start is captured before Text is reassigned, so the caret can go back where
                // the selection began. "12345" with start 1 and length 2 becomes "145" with the
                // caret at 1.
                int selectionStart = Target.SelectionStart;
                Target.Text = Target.Text.Remove(Target.SelectionStart, Target.SelectionLength);
                Target.CaretIndex = selectionStart;
            }
        }

        /// <summary>
        /// Toggles a leading minus sign. A leading '-' is removed, while a leading '+' or no sign
        /// becomes '-'. Empty text is ignored.
        /// </summary>
        public void SignClicked()
        {
            if (Target is null) return;
            if (Target.Text.Length <= 0) return;

            // Caret and selection are read before Text changes and are then shifted by one per
            // removed or added character. "-12" with the caret at 3 becomes "12" with the caret at
            // 2, and "+5" with the caret at 1 becomes "-5" with the caret still at 1.
            int caretIndex = Target.CaretIndex;
            int selectionStart = Target.SelectionStart;
            int selectionLength = Target.SelectionLength;

            char? sign = null;

            if (Target.Text[0] == '-' || Target.Text[0] == '+')
            {
                sign = Target.Text[0];
                Target.Text = Target.Text.Remove(0, 1);
                selectionStart--;
                caretIndex--;
            }

            if (sign is null || sign == '+')
            {
                Target.Text = Target.Text.Insert(0, "-");
                selectionStart++;
                caretIndex++;
            }

            // Clamps at 0. A caret at 0 on "-12" would otherwise move to -1.
            Target.CaretIndex = Math.Max(0, caretIndex);

            // The selection is restored only if one existed, keeping its original length.
            if (selectionLength > 0)
            {
                Target.SelectionStart = Math.Max(0, selectionStart);
                Target.SelectionLength = selectionLength;
            }
        }

        public enum Layout
        {
            Calculator,
            Telephone,
        }
    }
}
