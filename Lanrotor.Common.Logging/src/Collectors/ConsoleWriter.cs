/*
 * Writes log text to the process console and, when colors are enabled, first sets the console's
 * foreground and background from a per-severity map. The UseColors flag and the color pairs live
 * in the base property store. OnCustomPropertyChanged copies them into _useColors and
 * _severityToColorMap, which WriteToTarget reads. Each color pair is stored as a
 * "Foreground;Background" string of ConsoleColor names.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Types;

namespace Lanrotor.Common.Logging.Collectors
{
    public sealed class ConsoleWriter : Collector
    {
        public enum Property
        {
            Unknown,
            DebugMessageColor,
            NoticeMessageColor,
            InformationalMessageColor,
            WarningMessageColor,
            ErrorMessageColor
        }

        public const string UseColorsPropertyName = "UseColors";

        /// <summary>
        /// Maps each color property to its severity; Unknown is absent, so an unrecognized property
        /// name makes the lookup in OnCustomPropertyChanged throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Property, Severity> s_propertyToSeverity = new Dictionary<Property, Severity>
            {
                { Property.DebugMessageColor, Severity.Debug },
                { Property.NoticeMessageColor, Severity.Notice },
                { Property.InformationalMessageColor, Severity.Informational},
                { Property.WarningMessageColor, Severity.Warning },
                { Property.ErrorMessageColor, Severity.Error }
            };

        /// <summary>
        /// Cached copy of the UseColors property, updated in OnCustomPropertyChanged rather than by
        /// the UseColors setter.
        /// </summary>
        private bool _useColors;
        private readonly Dictionary<Severity, Tuple<ConsoleColor, ConsoleColor>> _severityToColorMap = new Dictionary
            <Severity, Tuple<ConsoleColor, ConsoleColor>>
        {
            { Severity.Debug, Tuple.Create(ConsoleColor.Gray, ConsoleColor.Black) },
            { Severity.Informational, Tuple.Create(ConsoleColor.Gray, ConsoleColor.Black) },
            { Severity.Notice, Tuple.Create(ConsoleColor.Gray, ConsoleColor.Black) },
            { Severity.Warning, Tuple.Create(ConsoleColor.Yellow, ConsoleColor.Black) },
            { Severity.Error, Tuple.Create(ConsoleColor.Red, ConsoleColor.Black) }
        };

        /// <summary>
        /// Registers UseColors as true and one color property per severity, such as "Yellow;Black"
        /// for warnings; the field is set to true to match.
        /// </summary>
        public ConsoleWriter(IReadOnlySeverityMap map)
            : base(
                "Console",
                map,
                new Tuple<string, Variant>(UseColorsPropertyName, new Variant(true)),
                MakeProperty(Property.DebugMessageColor, ConsoleColor.Gray, ConsoleColor.Black),
                MakeProperty(Property.NoticeMessageColor, ConsoleColor.Gray, ConsoleColor.Black),
                MakeProperty(Property.InformationalMessageColor, ConsoleColor.Gray, ConsoleColor.Black),
                MakeProperty(Property.WarningMessageColor, ConsoleColor.Yellow, ConsoleColor.Black),
                MakeProperty(Property.ErrorMessageColor, ConsoleColor.Red, ConsoleColor.Black))
        {
            _useColors = true;
        }

        public Property<Variant> this[Property property]
        {
            get
            {
                return this[property.ToString()];
            }
        }

        /// <summary>
        /// The getter reads the cached field but the setter writes through the property store, so a
        /// new value shows here only after OnCustomPropertyChanged has handled it.
        /// </summary>
        public bool UseColors
        {
            get
            {
                return _useColors;
            }
            set
            {
                this[UseColorsPropertyName].Value = new Variant(value);
            }
        }

        protected override void WriteToTarget(Severity severity, string message)
        {
            // The console is process-wide and the colors are not reset after the write, so they
            // also apply to any later output until changed.
            if (_useColors)
            {
                var colors = _severityToColorMap[severity];
                // Each color is assigned only when it differs from the current console color.
                if (Console.ForegroundColor != colors.Item1)
                {
                    Console.ForegroundColor = colors.Item1;
                }
                if (Console.BackgroundColor != colors.Item2)
                {
                    Console.BackgroundColor = colors.Item2;
                }
            }

            // No newline is added; the message must carry its own line break.
            Console.Write(message);
        }

        protected override void OnCustomPropertyChanged(Property<Variant> property)
        {
            if (property.Name == UseColorsPropertyName)
            {
                _useColors = property.Value.AsBool();
                // Turning colors off restores Gray on Black so later output does not keep the last
                // severity's colors.
                if (!_useColors)
                {
                    Console.ForegroundColor = ConsoleColor.Gray;
                    Console.BackgroundColor = ConsoleColor.Black;
                }
            }
            else
            {
                var consolePropertyItem = EnumType.Parse(property.Name, false, Property.Unknown);
                var colorValues = property.Value.AsString().Split(';');
                if (colorValues != null)
                {
                    // A value without a ';' splits into one part, so the background takes Black
                    // from the Length check.
                    var foreground = colorValues.Length > 0
                        ? EnumType.Parse(colorValues[0], false, ConsoleColor.Gray)
                        : ConsoleColor.Gray;

                    var background = colorValues.Length > 1
                        ? EnumType.Parse(colorValues[1], false, ConsoleColor.Black)
                        : ConsoleColor.Black;

                    var severity = s_propertyToSeverity[consolePropertyItem];
                    _severityToColorMap[severity] = Tuple.Create(foreground, background);
                }
            }
        }

        private static Tuple<string, Variant> MakeProperty(
            Property property,
            ConsoleColor foreground,
            ConsoleColor background)
        {
            return Tuple.Create(
                property.ToString(),
                new Variant(foreground.ToString() + ";" + background.ToString()));
        }
    }
}
