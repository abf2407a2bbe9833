/*
 * One cell of a generic list, tied to its column and row, that exposes a value and optional color
 * overrides as observable properties. The value type and read-only state come from the column.
 * Each displayed color is the cell's own override or, when that is null, the column's color.
 * ReadExpress updates the overrides and the value from a container node, and
 * ObservableObject.SetProperty raises PropertyChanged only when a value actually changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
    public sealed class GenericListCell : ObservableObject
    {
        private readonly GenericListColumn _column;
        private readonly GenericListRow _row;

        private GenericListCellValue _value;

        private ColorArgb? _foregroundColorCore;
        private ColorArgb? _backgroundColorCore;

        internal GenericListCell(GenericListColumn column, GenericListRow row)
        {
            _column = column;
            _row = row;
        }

        public GenericListColumnValueType ValueType => _column.ValueType;
        public bool IsReadOnly => _column.IsReadOnly;

        /// <summary>
        /// Falls back to the column color when the cell has no override, so clearing the override
        /// makes the cell follow its column again.
        /// </summary>
        public ColorArgb? ForegroundColor => ForegroundColorCore ?? _column.ForegroundColor;

        public ColorArgb? BackgroundColor => BackgroundColorCore ?? _column.BackgroundColor;

        public GenericListCellValue Value
        {
            get => _value;
            private set => SetProperty(ref _value, value);
        }

        public ColorArgb? ForegroundColorCore
        {
            get => _foregroundColorCore;
            private set => SetProperty(ref _foregroundColorCore, value);
        }

        public ColorArgb? BackgroundColorCore
        {
            get => _backgroundColorCore;
            private set => SetProperty(ref _backgroundColorCore, value);
        }

        /// <summary>
        /// A null or non-container node is ignored. Children are applied in order, so if a
        /// container holds both Icon and Text, the later one becomes the value. A ColorFg or
        /// ColorBg node whose Type is not Cfgcolor clears that override to null, which puts the
        /// cell back on the column's color. Unknown ids are skipped.
        /// </summary>
        internal void ReadExpress(ExpressNode container)
        {
            if (container is null || !container.IsContainer)
            {
                return;
            }

            foreach (var node in container)
            {
                var type = node.Type;

                switch (node.Id)
                {
                    case EExpress.ColorFg:
                        if (type == EExpress.Cfgcolor)
                        {
                            ForegroundColorCore = node.GetValue<ColorArgb>();
                        }
                        else
                        {
                            ForegroundColorCore = null;
                        }
                        break;
                    case EExpress.ColorBg:
                        if (type == EExpress.Cfgcolor)
                        {
                            BackgroundColorCore = node.GetValue<ColorArgb>();
                        }
                        else
                        {
                            BackgroundColorCore = null;
                        }
                        break;

                    case EExpress.Icon:
                        Value = new GenericListCellValue.ImageId(node.GetValueAsLong(-1L));
                        break;

                    case EExpress.Text:
                        Value = new GenericListCellValue.String(node.GetValue<string>());
                        break;
                }
            }
        }
    }
}
