/*
 * One row in the options list: a fixed display value, index and checkbox visibility, plus a
 * toolkit-generated, change-notifying IsChecked; ToString returns the value so plain list items
 * show it.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace vsmPanel.Presentation.Controls
{
    public partial class OptionsListViewParameter : ObservableObject
    {
        [ObservableProperty]
        private bool _isChecked;

        public OptionsListViewParameter(int index, string value, Visibility showCheckBox = Visibility.Hidden)
        {
            Index = index;
            Value = value;
            ShowCheckBox = showCheckBox;
        }

        public int Index { get; }
        public string Value { get; }
        public Visibility ShowCheckBox { get; }

        public override string ToString()
        {
            return Value;
        }
    }
}
