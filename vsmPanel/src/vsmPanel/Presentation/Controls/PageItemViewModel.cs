/*
 * View model base that places a page item on its panel. An item whose Position equals
 * IntegerRect.Zero, or that has no model, counts as default-positioned and is sized by the panel;
 * otherwise its own VisualPosition sets the limits. After the view measures the item,
 * SetActualSize stores a centred default position for such items.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Dom;
using vsmPanel.Lib.Base;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls
{
    public abstract partial class PageItemViewModel : ColoredItemViewModel
    {
        [ObservableProperty]
        private Brush _gridBrush = Brushes.LightGray;

        public const double DEFAULT_WIDTH = 500d;
        public const double DEFAULT_HEIGHT = 500d;

        public abstract PageItem PageItemModel { get; }

        public static T ValueOrDefault<T>(T? value, T @default)
            where T : struct
        {
            return value ?? @default;
        }

        public bool IsDefaultPosition
        {
            get
            {
                // A missing model counts as default, which guarantees that the else branches of
                // MaxModelWidth and MaxModelHeight always have a model.
                if (PageItemModel == null)
                {
                    return true;
                }
                return PageItemModel.Position == IntegerRect.Zero;
            }
        }

        public double MaxModelWidth
        {
            get
            {
                if (IsDefaultPosition)
                {
                    // Without a model the limit falls back to 500 pixels.
                    return PageItemModel != null ? PageItemModel.Panel.Size.Width : DEFAULT_WIDTH;
                }
                else
                {
                    return PageItemModel.VisualPosition.Width;
                }
            }
        }

        public double MaxModelHeight
        {
            get
            {
                if (IsDefaultPosition)
                {
                    return PageItemModel != null ? PageItemModel.Panel.Size.Height : DEFAULT_HEIGHT;
                }
                else
                {
                    return PageItemModel.VisualPosition.Height;
                }
            }
        }

        public void SetActualSize(double actualWidth, double actualHeight)
        {
            if (PageItemModel == null)
            {
                return;
            }

            if (IsDefaultPosition)
            {
                // Centres the item on the panel, truncating to integers. An 800 by 600 panel and a
                // 200 by 100 item give x 300 and y 250, and the stored rectangle keeps the panel's
                // full size, not the item's.
                int x = (int)(MaxModelWidth / 2 - (actualWidth) / 2);
                int y = (int)(MaxModelHeight / 2 - (actualHeight) / 2);
                PageItemModel.PositionDefault = new IntegerRect(x, y, (int)MaxModelWidth, (int)MaxModelHeight);
            }
        }
    }
}
