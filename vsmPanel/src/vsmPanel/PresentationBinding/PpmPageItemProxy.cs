/*
 * Turns the peak meter's raw string and integer settings into typed Logic properties for binding,
 * as those settings change on the base page item. Each Logic setter is private, and only
 * OnPropertyChanged assigns them, with one case for each source property.
 */
using System;
using System.ComponentModel;
using vsmPanel.Data.Ppm;
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding
{
    public class PpmPageItemProxy : PpmPageItem
    {
        private LogicType _logicType;
        private LogicStereoType _logicStereoType;
        private LogicSegments _logicSegments;
        private int _logicHold;
        private int _logicDecay;

        internal PpmPageItemProxy(ProxyFactory factory, PanelProxy panel) :
            base(factory, panel)
        {
        }

        public LogicType LogicType
        {
            get
            {
                return _logicType;
            }
            private set
            {
                SetProperty(ref _logicType, value, "LogicType");
            }
        }

        public LogicStereoType LogicStereoType
        {
            get
            {
                return _logicStereoType;
            }
            private set
            {
                SetProperty(ref _logicStereoType, value, "LogicStereoType");
            }
        }

        public LogicSegments LogicSegments
        {
            get
            {
                return _logicSegments;
            }
            private set
            {
                SetProperty(ref _logicSegments, value, "LogicSegments");
            }
        }

        public int LogicHold
        {
            get
            {
                return _logicHold;
            }
            private set
            {
                SetProperty(ref _logicHold, value, "LogicHold");
            }
        }

        public int LogicDecay
        {
            get
            {
                return _logicDecay;
            }
            private set
            {
                SetProperty(ref _logicDecay, value, "LogicDecay");
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Each source name maps to one Logic property, and all other property names pass
            // through with no further change.
            switch (e.PropertyName)
            {
                case "PeakMeterType":
                    // Enum.TryParse is case sensitive here and also accepts numeric strings. Text
                    // that matches no name falls back to LogicType.Dit.
                    LogicType = Enum.TryParse<LogicType>(PeakMeterType, out var logicType) ? logicType : LogicType.Dit;
                    break;

                case "PeakMeterSegments":
                    // Only the three listed strings are recognized. Any other value, such as "40",
                    // keeps the current LogicSegments rather than resetting it.
                    LogicSegments = PeakMeterSegments switch
                    {
                        "53" => LogicSegments.Segments53,
                        "26" => LogicSegments.Segments26,
                        "Continuous" => LogicSegments.Continuous,
                        _ => LogicSegments
                    };
                    break;

                case "PeakMeterStereo":
                    // Stereo text that cannot be parsed falls back to Combined, as the type case
                    // does.
                    LogicStereoType = Enum.TryParse<LogicStereoType>(PeakMeterStereo, out var logicStereoType) ? logicStereoType : LogicStereoType.Combined;
                    break;

                case "PeakMeterDecay":
                    // Decay and hold are copied unchanged, with no range check.
                    LogicDecay = PeakMeterDecay;
                    break;

                case "PeakMeterHold":
                    LogicHold = PeakMeterHold;
                    break;
            }
        }
    }
}
