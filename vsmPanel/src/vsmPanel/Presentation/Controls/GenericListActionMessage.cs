/*
 * Carries one user action from a generic list: the cell, given by rsn, column id and row id, and
 * the action, which is a left click, a right click or a value, with value text only for value
 * actions.
 */
using System;

namespace vsmPanel.Presentation.Controls
{
    public class GenericListActionMessage
    {
        public const string ACTION_LEFT_CLICK = "LeftClick";
        public const string ACTION_RIGHT_CLICK = "RightClick";
        public const string ACTION_VALUE = "Value";

        public string Rsn { get; set; }
        public int ColumnId { get; set; }
        public int RowId { get; set; }
        public string Action { get; set; }
        public string Value { get; set; }

        public void SetActionValue(string rsn, int columnId, int rowId, string value)
        {
            Set(rsn, columnId, rowId, ACTION_VALUE, value);
        }

        public void SetActionLeftClick(string rsn, int columnId, int rowId)
        {
            Set(rsn, columnId, rowId, ACTION_LEFT_CLICK);
        }

        public void SetActionRightClick(string rsn, int columnId, int rowId)
        {
            Set(rsn, columnId, rowId, ACTION_RIGHT_CLICK);
        }

        /// <summary>
        /// Overwrites all five properties, so the click setters reset Value to null.
        /// </summary>
        public void Set(string rsn, int columnId, int rowId, string action, string value = null)
        {
            Rsn = rsn;
            ColumnId = columnId;
            RowId = rowId;
            Action = action;
            Value = value;
        }
    }
}
