/*
 * Carries a cell's old text and the text proposed by an edit; the list view model sends NextValue
 * to the server.
 */
using System;

namespace vsmPanel.Presentation.Controls.GenericList.ViewModel;

public class EditingCellValueEventArgs : EventArgs
{
    public EditingCellValueEventArgs(string oldValue, string nextValue)
    {
        OldValue = oldValue;
        NextValue = nextValue;
    }

    public string OldValue { get; }
    public string NextValue { get; }
}
