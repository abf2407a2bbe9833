/*
 * Page item that reads a clock's display settings from express nodes. These are three plain
 * attributes, a Colors container with seven colors, time and date display blocks, and two timer
 * blocks. ReadExpressContainer routes each container id to a small helper and splits the helper's
 * tuple into paired properties such as IsTimeVisible and TimeFormat. Any id this class does not
 * know goes to the PageItem readers. A property keeps its previous value when its node is absent,
 * except inside a time, date or timer block, where the helper supplies a default.
 */
using System;
using vsmPanel.Data;
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
    public class ClockPageItem : PageItem
    {
        /// <summary>
        /// Filled from the ShowDigit attribute as a raw int.
        /// </summary>
        private int _mode;

        private string _timeZoneId;

        private string _caption;

        private ColorArgb _hourHandColor;

        private ColorArgb _minuteHandColor;

        private ColorArgb _secondHandColor;

        private ColorArgb _digitColor;

        private ColorArgb _ticksColor;

        private ColorArgb _timer1Color;

        private ColorArgb _timer2Color;

        private bool _isDateVisible;

        private string _dateFormat;

        private bool _isTimeVisible;

        private string _timeFormat;

        /// <summary>
        /// Rsn of the Timer1 container itself, not a value inside it; 0 until a Timer1 block is
        /// read.
        /// </summary>
        private ulong _timer1Rsn;

        private bool _isTimer1Visible;

        private ulong _timer2Rsn;

        private bool _isTimer2Visible;

        public ClockPageItem(DomObjectFactory factory, Panel panel)
            : base(factory, panel)
        {
        }

        public override int ZIndex => GetSmartPageItemZIndex(this);

        public int Mode
        {
            get => _mode;
            private set => SetProperty(ref _mode, value);
        }

        public string TimeZoneId
        {
            get => _timeZoneId;
            private set => SetProperty(ref _timeZoneId, value);
        }

        public string Caption
        {
            get => _caption;

            private set => SetProperty(ref _caption, value);
        }

        public ColorArgb HourHandColor
        {
            get => _hourHandColor;
            private set => SetProperty(ref _hourHandColor, value);
        }

        public ColorArgb MinuteHandColor
        {
            get => _minuteHandColor;
            private set => SetProperty(ref _minuteHandColor, value);
        }

        public ColorArgb SecondHandColor
        {
            get => _secondHandColor;
            private set => SetProperty(ref _secondHandColor, value);
        }

        public ColorArgb DigitColor
        {
            get => _digitColor;
            private set => SetProperty(ref _digitColor, value);
        }

        public ColorArgb TicksColor
        {
            get => _ticksColor;
            private set => SetProperty(ref _ticksColor, value);
        }

        public ColorArgb Timer1Color
        {
            get => _timer1Color;
            private set => SetProperty(ref _timer1Color, value);
        }

        public ColorArgb Timer2Color
        {
            get => _timer2Color;
            private set => SetProperty(ref _timer2Color, value);
        }

        public bool IsDateVisible
        {
            get => _isDateVisible;
            private set => SetProperty(ref _isDateVisible, value);
        }

        public string DateFormat
        {
            get => _dateFormat;
            private set => SetProperty(ref _dateFormat, value);
        }

        public bool IsTimeVisible
        {
            get => _isTimeVisible;
            private set => SetProperty(ref _isTimeVisible, value);
        }

        public string TimeFormat
        {
            get => _timeFormat;
            private set => SetProperty(ref _timeFormat, value);
        }

        public ulong Timer1Rsn
        {
            get => _timer1Rsn;
            private set => SetProperty(ref _timer1Rsn, value);
        }

        public bool IsTimer1Visible
        {
            get => _isTimer1Visible;
            private set => SetProperty(ref _isTimer1Visible, value);
        }

        public ulong Timer2Rsn
        {
            get => _timer2Rsn;
            private set => SetProperty(ref _timer2Rsn, value);
        }

        public bool IsTimer2Visible
        {
            get => _isTimer2Visible;
            private set => SetProperty(ref _isTimer2Visible, value);
        }

        /// <summary>
        /// Handles ShowDigit, Caption and TimeZoneID and returns true. Other ids go to the base
        /// reader, and its result is returned unchanged.
        /// </summary>
        protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
        {
            switch (node.Id)
            {
                case EExpress.ShowDigit:
                    Mode = node.GetValue<int>();
                    break;

                case EExpress.Caption:
                    Caption = node.GetValue<string>();
                    break;

                case EExpress.TimeZoneID:
                    TimeZoneId = node.GetValue<string>();
                    break;

                default:
                    return base.ReadExpressAttribute(node, context);
            }

            return true;
        }

        /// <summary>
        /// Each case reads its whole container at once. DisplayTime and DisplayDate share
        /// ReadTimeOrDate, and Timer1 and Timer2 share ReadTimer, so both members of each pair
        /// follow identical default rules.
        /// </summary>
        protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
        {
            switch (node.Id)
            {
                case EExpress.Colors:
                    ReadColors(node);
                    break;

                case EExpress.DisplayTime:
                    var timeTuple = ReadTimeOrDate(node);
                    IsTimeVisible = timeTuple.Item1;
                    TimeFormat = timeTuple.Item2;
                    break;

                case EExpress.DisplayDate:
                    var dateTuple = ReadTimeOrDate(node);
                    IsDateVisible = dateTuple.Item1;
                    DateFormat = dateTuple.Item2;
                    break;

                case EExpress.Timer1:
                    var timer1Tuple = ReadTimer(node);
                    Timer1Rsn = timer1Tuple.Item1;
                    IsTimer1Visible = timer1Tuple.Item2;
                    break;

                case EExpress.Timer2:
                    var timer2Tuple = ReadTimer(node);
                    Timer2Rsn = timer2Tuple.Item1;
                    IsTimer2Visible = timer2Tuple.Item2;
                    break;

                default:
                    return base.ReadExpressContainer(node, context);
            }

            return true;
        }

        /// <summary>
        /// Walks every child of the Colors container and maps general color ids onto clock parts:
        /// Background to the hour hand, Border to the minute hand, TextColor to the second hand,
        /// BackColor to the digits and SplitColor to the ticks. Ids with no case are ignored, and a
        /// color missing from the container leaves its earlier value in place.
        /// </summary>
        private void ReadColors(ExpressNode container)
        {
            foreach (var node in container)
            {
                switch (node.Id)
                {
                    case EExpress.Background:
                        HourHandColor = node.GetValue<ColorArgb>();
                        break;

                    case EExpress.Border:
                        MinuteHandColor = node.GetValue<ColorArgb>();
                        break;

                    case EExpress.TextColor:
                        SecondHandColor = node.GetValue<ColorArgb>();
                        break;

                    case EExpress.BackColor:
                        DigitColor = node.GetValue<ColorArgb>();
                        break;

                    case EExpress.SplitColor:
                        TicksColor = node.GetValue<ColorArgb>();
                        break;

                    case EExpress.Timer1Color:
                        Timer1Color = node.GetValue<ColorArgb>();
                        break;

                    case EExpress.Timer2Color:
                        Timer2Color = node.GetValue<ColorArgb>();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns (visible, format). A missing IsVisible node counts as visible, and a missing
        /// NumberFormat node gives a null format. So a DisplayTime block with neither child still
        /// shows the time, with a null TimeFormat.
        /// </summary>
        private Tuple<bool, string> ReadTimeOrDate(ExpressNode container)
        {
            var visibleNode = container[EExpress.IsVisible];
            var visible = visibleNode != null ? visibleNode.GetValue<bool>() : true;
            var formatNode = container[EExpress.NumberFormat];
            var format = formatNode != null ? formatNode.GetValue<string>() : null;

            return Tuple.Create(visible, format);
        }

        /// <summary>
        /// Returns (rsn, visible), where the Rsn comes from the timer container itself rather than
        /// from a child. Unlike ReadTimeOrDate, a missing IsVisible node here means hidden, so an
        /// empty Timer1 block sets IsTimer1Visible to false.
        /// </summary>
        private Tuple<ulong, bool> ReadTimer(ExpressNode container)
        {
            var visibleNode = container[EExpress.IsVisible];
            var visible = visibleNode != null ? visibleNode.GetValue<bool>() : false;

            return Tuple.Create(container.Rsn, visible);
        }
    }
}
