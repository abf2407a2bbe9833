/*
 * Turns a parsed layout tree (row lists whose rows hold runs or spans of runs) into a WPF element
 * tree. emitLayout maps each row list to a Grid through emitRows, which builds one Border per row
 * with emitRow. Each border's child comes from emitRowContents: either a column grid of spans or a
 * DockPanel of runs, with one FormattedTextElement per run made by emitRun. One emitterState,
 * holding the two colours and the substitution texts, is passed unchanged down every call.
 * Optional string settings are turned into WPF values by the ImplHelpers converters, which throw
 * on text they cannot read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using vsmPanel.Lib.Controls.Wpf;
using static System.Windows.Documents.TextElement;
using StartupValues = vsmPanel.Layout.WpfEmitter;

namespace vsmPanel.Layout;
internal static partial class WpfEmitter {
    /// <summary>
    /// Immutable bundle passed to every emit method: the two brushes that colour rows and the texts
    /// that "$n" placeholders resolve to. Equality and hashing compare all three fields by value
    /// rather than by reference.
    /// </summary>
    internal sealed class emitterState : IEquatable<WpfEmitter.emitterState>, IStructuralEquatable {
        internal Brush _foreground;
        internal Brush _background;
        /// <summary>
        /// Element 0 answers "$1", element 1 answers "$2", and so on; emitText reads it but never
        /// changes it.
        /// </summary>
        internal string[] _contentText;

        internal Brush foreground {
            get => _foreground;
        }

        internal Brush background {
            get => _background;
        }

        internal string[] contentText {
            get => _contentText;
        }

        internal emitterState(Brush foreground, Brush background, string[] contentText) {
            this._foreground = foreground;
            this._background = background;
            this._contentText = contentText;
        }

        public override string ToString() {
            // "%+A" prints the record with F# structured formatting, field names included, for
            // debugging output.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WpfEmitter.emitterState, string>>(new PrintfFormat<FSharpFunc<WpfEmitter.emitterState, string>, Unit, string, string, WpfEmitter.emitterState>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp) {
            int hash = 0;
            // Folds the three field hashes in the order contentText, background, foreground; each
            // step adds the constant, the field's hash and the running hash shifted left 6 plus
            // shifted right 2. Changing this order changes every hash, so it must stay in step
            // with the equality methods below, which compare the same three fields.
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string[]>(comp, _contentText) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Brush>(comp, _background) + ((hash << 6) + (hash >> 2)));
            return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Brush>(comp, _foreground) + ((hash << 6) + (hash >> 2)));
        }

        public sealed override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Used by F# structural comparison with a supplied comparer; false for null or any object
        /// of another type, and otherwise true only when foreground, background and contentText all
        /// match under comp.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) {
            WpfEmitter.emitterState other = obj as WpfEmitter.emitterState;
            if (other != null) {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Brush>(comp, _foreground, other._foreground)) {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Brush>(comp, _background, other._background)) {
                        // Generic equality on string[] compares the arrays element by element, so
                        // two states built from separate but identical arrays are equal.
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string[]>(comp, _contentText, other._contentText);
                    }

                    return false;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Same field-by-field test as above but with the default F# equality semantics; a null
        /// argument gives false.
        /// </summary>
        public bool Equals(WpfEmitter.emitterState obj) {
            if (obj != null) {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Brush>(_foreground, obj._foreground)) {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Brush>(_background, obj._background)) {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string[]>(_contentText, obj._contentText);
                    }

                    return false;
                }

                return false;
            }

            return false;
        }

        public sealed override bool Equals(object obj) {
            WpfEmitter.emitterState other = obj as WpfEmitter.emitterState;
            if (other != null) {
                return Equals(other);
            }

            return false;
        }
    }

    internal static partial class Impl {
        /// <summary>
        /// These three Thickness values are read from WpfEmitter itself through the StartupValues
        /// alias.
        /// </summary>
        internal static Thickness defaultPadding => StartupValues.defaultPadding;

        internal static Thickness rightMargin => StartupValues.rightMargin;

        internal static Thickness leftMargin => StartupValues.leftMargin;

        /// <summary>
        /// Returns the substitution text for "$n" when n parses as an int from 1 to
        /// contentText.Length, and str unchanged in every other case. With contentText ["A", "B"]:
        /// "$2" gives "B", "$3", "$0" and "$-1" give themselves, and "$" alone or "$x" are returned
        /// as written. str must not be null, since Length is read first.
        /// </summary>
        internal static string emitText(WpfEmitter.emitterState state, string str) {
            if (str.Length > 1 && str.StartsWith("$")) {
                if (int.TryParse(str.Substring(1), out int result)) {
                    bool inRange;
                    if (result > 0) {
                        inRange = result <= state.contentText.Length;
                    } else {
                        inRange = false;
                    }

                    if (inRange) {
                        int index = result;
                        // Placeholders count from 1, so n maps to element n - 1.
                        return state.contentText[index - 1];
                    }
                }

                return str;
            }

            return str;
        }

        /// <summary>
        /// Builds the outermost Grid. The layout's padding (or defaultPadding) is set as the Margin
        /// of each row grid, not as padding of the outer grid.
        /// </summary>
        internal static UIElement emitLayout(WpfEmitter.emitterState state, Ast.layout layout) {
            Grid grid = new Grid();
            FSharpOption<string> padding = layout.padding;
            Thickness margin;
            if (padding == null) {
                margin = defaultPadding;
            } else {
                margin = WpfEmitter.ImplHelpers.parseThickness.Invoke(padding.Value);
            }

            FSharpList<Grid> rowGrids = ListModule.Map<FSharpList<Ast.row>, Grid>(new Impl.EmitRowsFunc(state), layout.rowLists);
            // No row or column is set on these children, so every row grid sits in the outer
            // grid's single cell and later ones draw over earlier ones.
            foreach (Grid rowGrid in rowGrids) {
                grid.Children.Add(rowGrid);
                rowGrid.Margin = margin;
            }

            return grid;
        }

        /// <summary>
        /// Builds one row: a RowDefinition for the parent grid and the Border that goes in that
        /// row, returned together so emitRows can add both. index must match the RowDefinition's
        /// position, because Grid.SetRow uses it.
        /// </summary>
        internal static Tuple<RowDefinition, Border> emitRow(WpfEmitter.emitterState state, int index, Ast.row row) {
            RowDefinition rowDef = new RowDefinition();
            // Height is only set when given; otherwise the RowDefinition keeps its default star
            // height, sharing space with other unset rows.
            Tools.ifSome(new Impl.SetRowHeightFunc(rowDef), row.height);
            Border border = new Border();
            Grid.SetRow(border, index);
            FSharpOption<bool> inverted = row.invert;
            // A missing invert flag counts as false. Normal rows draw border and text in the
            // foreground brush over no fill; inverted rows fill with the foreground brush and draw
            // border and text in the background brush.
            if (inverted == null || !inverted.Value) {
                border.BorderBrush = state.foreground;
                // TextElement.Foreground set on the border is inherited by the text elements
                // inside it, so runs without their own foreground take the row's colour.
                SetForeground(border, state.foreground);
            } else {
                border.BorderBrush = state.background;
                border.Background = state.foreground;
                SetForeground(border, state.background);
            }

            Tools.ifSome(new Impl.SetBorderThicknessFunc(border), row.border);
            FSharpOption<string> rowPadding = row.padding;
            Thickness padding;
            if (rowPadding == null) {
                padding = defaultPadding;
            } else {
                padding = WpfEmitter.ImplHelpers.parseThickness.Invoke(rowPadding.Value);
            }

            border.Padding = padding;
            // The row's content is built last, after the colours are set on the border it will
            // inherit from.
            border.Child = emitRowContents(state, row.contents);
            return new Tuple<RowDefinition, Border>(rowDef, border);
        }

        /// <summary>
        /// One grid row per layout row, in order. The row borders are the grid's only children,
        /// so child i is row i.
        /// </summary>
        internal static Grid emitRows(WpfEmitter.emitterState state, FSharpList<Ast.row> rows) {
            Grid grid = new Grid();
            int index = 0;
            foreach (Ast.row row in rows) {
                Tuple<RowDefinition, Border> emitted = emitRow(state, index++, row);
                grid.RowDefinitions.Add(emitted.Item1);
                grid.Children.Add(emitted.Item2);
            }

            return grid;
        }

        /// <summary>
        /// Each span gets a column of equal width and docks its runs as a Runs row does.
        /// </summary>
        internal static UIElement emitSpans(WpfEmitter.emitterState state, FSharpList<FSharpList<Ast.run>> spans) {
            Grid grid = new Grid();
            int index = 0;
            foreach (FSharpList<Ast.run> span in spans) {
                // A ColumnDefinition with no width set defaults to one star, which is what makes
                // all span columns equal.
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                // Each span is laid out by emitRuns independently; an empty span gives an empty
                // DockPanel.
                DockPanel panel = emitRuns(state, span);
                Grid.SetColumn(panel, index++);
                grid.Children.Add(panel);
            }

            return grid;
        }

        /// <summary>
        /// Only non-empty lists are emitted: an F# list's TailOrNull is null only for the empty
        /// list. An empty Spans or Runs list gives an empty Grid. Any case that is not Spans is
        /// cast to Runs.
        /// </summary>
        internal static UIElement emitRowContents(WpfEmitter.emitterState state, Ast.rowContents rowContents) {
            if (rowContents is Ast.rowContents.Spans spans) {
                if (spans.item.TailOrNull != null) {
                    return emitSpans(state, spans.item);
                }
            } else {
                Ast.rowContents.Runs runs = (Ast.rowContents.Runs)rowContents;
                if (runs.item.TailOrNull != null) {
                    return emitRuns(state, runs.item);
                }
            }

            return new Grid();
        }

        /// <summary>
        /// Decides whether the last run should fill the space left by the others, then adds every
        /// run in order through AddRunFunc.
        /// </summary>
        internal static DockPanel emitRuns(WpfEmitter.emitterState state, FSharpList<Ast.run> runs) {
            DockPanel dockPanel = new DockPanel();
            bool hasFillRun;
            // With two or more runs, the last one fills only if it has no align or its align
            // matches "center" under Tools.matchText; otherwise LastChildFill is turned off so a
            // last run aligned "left" or "right" docks like the rest. A single run always fills.
            if (runs.Length > 1) {
                Ast.run lastRun = runs[runs.Length - 1];
                FSharpOption<string> align = lastRun.align;
                if (align == null || Tools.matchText("center", align.Value) != null) {
                    hasFillRun = true;
                } else {
                    dockPanel.LastChildFill = false;
                    hasFillRun = false;
                }
            } else {
                hasFillRun = true;
            }

            // Runs are added in list order, which is the order DockPanel docks them, so earlier
            // runs take their edge space first.
            SeqModule.IterateIndexed<Ast.run>(new Impl.AddRunFunc(state, runs, dockPanel, hasFillRun), runs);
            return dockPanel;
        }

        /// <summary>
        /// Makes the element for one run. Example: three runs aligned "left", none, "right" give
        /// Left, default dock and Right with LastChildFill off; with the last run's align missing
        /// it fills the rest and its text is centred.
        /// </summary>
        internal static FormattedTextElement emitRun(WpfEmitter.emitterState state, bool isFillRun, Ast.run run) {
            FormattedTextElement element = new FormattedTextElement {
                Text = emitText(state, run.text)
            };
            FSharpOption<string> align = run.align;
            // "left" docks the element to the left and spaces it from what follows with
            // rightMargin; "right" is the mirror case. Any other align keeps DockPanel's default
            // dock.
            if (align != null && Tools.matchText("left", align.Value) != null) {
                DockPanel.SetDock(element, Dock.Left);
                element.Margin = rightMargin;
            } else if (align != null && Tools.matchText("right", align.Value) != null) {
                DockPanel.SetDock(element, Dock.Right);
                element.Margin = leftMargin;
            }

            // Only a fill run sets TextAlignment, because it alone is wider than its text. A
            // missing align gives Center; otherwise the align text must name a TextAlignment
            // value, or parsing throws.
            if (isFillRun) {
                align = run.align;
                TextAlignment textAlignment;
                if (align == null) {
                    textAlignment = TextAlignment.Center;
                } else {
                    textAlignment = WpfEmitter.ImplHelpers.parseTextAlignment<string>(align.Value);
                }

                element.TextAlignment = textAlignment;
            }

            FSharpOption<string> verticalAlign = run.valign;
            VerticalAlignment verticalAlignment;
            // With no valign the element is centred vertically in its row; otherwise the text must
            // name a VerticalAlignment value such as "top", "bottom" or "stretch", in any case.
            if (verticalAlign == null) {
                verticalAlignment = VerticalAlignment.Center;
            } else {
                verticalAlignment = WpfEmitter.ImplHelpers.parseVerticalAlignment<string>(verticalAlign.Value);
            }

            element.VerticalAlignment = verticalAlignment;
            // Each optional style is applied only when present; parsing happens inside the
            // closures, so bad text throws here.
            Tools.ifSome(new Impl.SetFontSizeFunc(element), run.fontSize);
            Tools.ifSome(new Impl.SetFontWeightFunc(element), run.fontWeight);
            Tools.ifSome(new Impl.SetFontStyleFunc(element), run.fontStyle);
            Tools.ifSome(new Impl.SetBackgroundFunc(element), run.background);
            Tools.ifSome(new Impl.SetForegroundFunc(element), run.foreground);
            return element;
        }

        /// <summary>
        /// Closure for ListModule.Map in emitLayout: carries the shared state and builds one Grid
        /// per row list.
        /// </summary>
        internal sealed class EmitRowsFunc : FSharpFunc<FSharpList<Ast.row>, Grid> {
            public WpfEmitter.emitterState state;

            internal EmitRowsFunc(WpfEmitter.emitterState state) {
                this.state = state;
            }

            public override Grid Invoke(FSharpList<Ast.row> rows) {
                return WpfEmitter.Impl.emitRows(state, rows);
            }
        }

        /// <summary>
        /// Closure for Tools.ifSome: parses the row height text and sets it on the captured
        /// RowDefinition.
        /// </summary>
        internal sealed class SetRowHeightFunc : FSharpFunc<string, Unit> {
            public RowDefinition rowDef;

            internal SetRowHeightFunc(RowDefinition rowDef) {
                this.rowDef = rowDef;
            }

            public override Unit Invoke(string str) {
                rowDef.Height = WpfEmitter.ImplHelpers.parseGridLength.Invoke(str);
                // F# represents unit as null, so null is the normal result here and in the other
                // Unit closures.
                return null;
            }
        }

        /// <summary>
        /// Closure for Tools.ifSome: parses the border text as a Thickness, such as "1" or
        /// "0,1,0,0".
        /// </summary>
        internal sealed class SetBorderThicknessFunc : FSharpFunc<string, Unit> {
            public Border border;

            internal SetBorderThicknessFunc(Border border) {
                this.border = border;
            }

            public override Unit Invoke(string str) {
                border.BorderThickness = WpfEmitter.ImplHelpers.parseThickness.Invoke(str);
                return null;
            }
        }

        /// <summary>
        /// Two-argument closure for SeqModule.IterateIndexed. runs is kept so the index can be
        /// checked against the last position.
        /// </summary>
        internal sealed class AddRunFunc : OptimizedClosures.FSharpFunc<int, Ast.run, Unit> {
            public WpfEmitter.emitterState state;

            public FSharpList<Ast.run> runs;

            public DockPanel panel;

            public bool hasFillRun;

            internal AddRunFunc(WpfEmitter.emitterState state, FSharpList<Ast.run> runs, DockPanel panel, bool hasFillRun) {
                this.state = state;
                this.runs = runs;
                this.panel = panel;
                this.hasFillRun = hasFillRun;
            }

            public override Unit Invoke(int index, Ast.run run) {
                bool isFillRun;
                if (hasFillRun) {
                    // Only the final run (index runs.Length - 1) fills, and only when emitRuns
                    // allowed a fill run.
                    isFillRun = index == runs.Length - 1;
                } else {
                    isFillRun = false;
                }

                FormattedTextElement element = WpfEmitter.Impl.emitRun(state, isFillRun, run);
                panel.Children.Add(element);
                return null;
            }
        }

        internal sealed class SetFontSizeFunc : FSharpFunc<string, Unit> {
            public FormattedTextElement elem;

            internal SetFontSizeFunc(FormattedTextElement elem) {
                this.elem = elem;
            }

            public override Unit Invoke(string str) {
                // Font size, weight and style are set through the TextElement attached properties,
                // so they apply to this element and are inherited by its content.
                SetFontSize(elem, WpfEmitter.ImplHelpers.parseFontSize(str));
                return null;
            }
        }

        internal sealed class SetFontWeightFunc : FSharpFunc<string, Unit> {
            public FormattedTextElement elem;

            internal SetFontWeightFunc(FormattedTextElement elem) {
                this.elem = elem;
            }

            public override Unit Invoke(string str) {
                SetFontWeight(elem, WpfEmitter.ImplHelpers.parseFontWeight.Invoke(str));
                return null;
            }
        }

        internal sealed class SetFontStyleFunc : FSharpFunc<string, Unit> {
            public FormattedTextElement elem;

            internal SetFontStyleFunc(FormattedTextElement elem) {
                this.elem = elem;
            }

            public override Unit Invoke(string str) {
                SetFontStyle(elem, WpfEmitter.ImplHelpers.parseFontStyle.Invoke(str));
                return null;
            }
        }

        internal sealed class SetBackgroundFunc : FSharpFunc<string, Unit> {
            public FormattedTextElement elem;

            internal SetBackgroundFunc(FormattedTextElement elem) {
                this.elem = elem;
            }

            public override Unit Invoke(string str) {
                // The run's own background is set as the element's Background property, while its
                // foreground goes through the attached TextElement.Foreground below.
                elem.Background = WpfEmitter.ImplHelpers.parseBrush.Invoke(str);
                return null;
            }
        }

        internal sealed class SetForegroundFunc : FSharpFunc<string, Unit> {
            public FormattedTextElement elem;

            internal SetForegroundFunc(FormattedTextElement elem) {
                this.elem = elem;
            }

            public override Unit Invoke(string str) {
                SetForeground(elem, WpfEmitter.ImplHelpers.parseBrush.Invoke(str));
                return null;
            }
        }
    }

    [global::Microsoft.FSharp.Core.AutoOpenAttribute]
    internal static partial class ImplHelpers {
        /// <summary>
        /// These parsers and converters are read from WpfEmitter itself through the StartupValues
        /// alias; the Parse*Func classes below use the converters.
        /// </summary>
        internal static FSharpFunc<string, GridLength> parseGridLength => StartupValues.parseGridLength;

        internal static TypeConverter gridLengthConverter => StartupValues.gridLengthConverter;

        internal static FSharpFunc<string, Thickness> parseThickness => StartupValues.parseThickness;

        internal static TypeConverter thicknessConverter => StartupValues.thicknessConverter;

        internal static FSharpFunc<string, System.Windows.FontWeight> parseFontWeight => StartupValues.parseFontWeight;

        internal static System.Windows.FontWeightConverter fontWeightConverter => StartupValues.fontWeightConverter;

        internal static FSharpFunc<string, System.Windows.FontStyle> parseFontStyle => StartupValues.parseFontStyle;

        internal static System.Windows.FontStyleConverter fontStyleConverter => StartupValues.fontStyleConverter;

        internal static FSharpFunc<string, Brush> parseBrush => StartupValues.parseBrush;

        internal static BrushConverter brushConverter => StartupValues.brushConverter;

        /// <summary>
        /// Reads the enum name in any case ("left", "Center", ...); other text throws. The value
        /// is read through its text, so any type whose text names an alignment will do.
        /// </summary>
        internal static TextAlignment parseTextAlignment<a>(a value) {
            return (TextAlignment)Enum.Parse(typeof(TextAlignment), value.ToString(), true);
        }

        /// <summary>
        /// Same case-insensitive enum-name parse as parseTextAlignment; unknown text throws.
        /// </summary>
        internal static VerticalAlignment parseVerticalAlignment<a>(a value) {
            return (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), value.ToString(), true);
        }

        /// <summary>
        /// Device-independent pixels, or a size with a unit such as "12pt", as FontSize text in
        /// XAML.
        /// </summary>
        internal static double parseFontSize(string str) {
            // A new converter is made on each call, and invariant culture means decimals use a
            // point. "12pt" gives 16.0, as points convert at 96/72 pixels per point; text it
            // cannot read throws.
            return (double)new FontSizeConverter().ConvertFromInvariantString(str);
        }

        internal sealed class ParseGridLengthFunc : FSharpFunc<string, GridLength> {
            /// <summary>
            /// One shared instance is enough because the closure has no state; the same holds for
            /// each parser below.
            /// </summary>
            internal static readonly ParseGridLengthFunc Instance = new ParseGridLengthFunc();

            internal ParseGridLengthFunc() {
            }

            public override GridLength Invoke(string str) {
                // Invariant-culture parse of grid length text such as "Auto", "2*" or "40"; the
                // cast needs the converter to return a GridLength.
                return (GridLength)WpfEmitter.ImplHelpers.gridLengthConverter.ConvertFromInvariantString(str);
            }
        }

        internal sealed class ParseThicknessFunc : FSharpFunc<string, Thickness> {
            internal static readonly ParseThicknessFunc Instance = new ParseThicknessFunc();

            internal ParseThicknessFunc() {
            }

            public override Thickness Invoke(string str) {
                // Accepts one, two or four comma-separated numbers, such as "4" or "1,2,3,4";
                // unreadable text throws.
                return (Thickness)WpfEmitter.ImplHelpers.thicknessConverter.ConvertFromInvariantString(str);
            }
        }

        internal sealed class ParseFontWeightFunc : FSharpFunc<string, System.Windows.FontWeight> {
            internal static readonly ParseFontWeightFunc Instance = new ParseFontWeightFunc();

            internal ParseFontWeightFunc() {
            }

            public override System.Windows.FontWeight Invoke(string str) {
                // Reads weight names such as "Bold" or "Normal".
                return (System.Windows.FontWeight)WpfEmitter.ImplHelpers.fontWeightConverter.ConvertFromInvariantString(str);
            }
        }

        internal sealed class ParseFontStyleFunc : FSharpFunc<string, System.Windows.FontStyle> {
            internal static readonly ParseFontStyleFunc Instance = new ParseFontStyleFunc();

            internal ParseFontStyleFunc() {
            }

            public override System.Windows.FontStyle Invoke(string str) {
                // Reads style names such as "Italic" or "Normal".
                return (System.Windows.FontStyle)WpfEmitter.ImplHelpers.fontStyleConverter.ConvertFromInvariantString(str);
            }
        }

        internal sealed class ParseBrushFunc : FSharpFunc<string, Brush> {
            internal static readonly ParseBrushFunc Instance = new ParseBrushFunc();

            internal ParseBrushFunc() {
            }

            public override Brush Invoke(string str) {
                // Reads colour names such as "Red" or hex text such as "#FF0000" and returns the
                // brush the converter builds.
                return (Brush)WpfEmitter.ImplHelpers.brushConverter.ConvertFromInvariantString(str);
            }
        }
    }
}
