/*
 * Backs a column header for a signal group. It watches the Targets group and each of its signals
 * so it can announce CountColumn changes, and it turns signal labels into titles that carry
 * grouped subtitles. GetHierarchicalNames feeds HeaderValueParser pairs into grouping by
 * consecutive title. DetermineBaseColumnWindth and GetMinColumWidthOrValue turn measured title and
 * subtitle widths into a per-subcolumn width no smaller than MIN_PER_COLUMN_WIDTH.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using static vsmPanel.Dom.ShuffleViewPageItem;

namespace vsmPanel.Presentation.Controls
{
    public class HeaderViewModel : ObservableObject, IShuffleHeaderViewModel
    {
        public const double MIN_PER_COLUMN_WIDTH = 30;

        public string? TargetsName => Targets?.Name;
        public int CountColumn => Targets?.Signals?.Count ?? 0;

        private SignalGroup? _targets;
        /// <summary>
        /// Returns null when there is no target group or no signal list. Otherwise it returns one
        /// entry per run of adjacent signals that share a title.
        /// </summary>
        public IEnumerable<TitleWidth<string?>>? GetHierarchicalNames()
        {
            var signals = Targets?.Signals;
            if (signals == null)
            {
                return null;
            }

            return GetHierarchicalNames(HeaderValueParser.GetItems(signals.Select(s => s.Label)));
        }

        public double DetermineMinBaseColumnWindth(IEnumerable<TitleWidth<double>> titleItemArray)
        {
            // A null input becomes 0 and is then raised to the 30 minimum.
            return GetMinColumWidthOrValue(DetermineBaseColumnWindth(titleItemArray) ?? 0);
        }

        public SignalGroup? Targets
        {
            get => _targets;
            set
            {
                // Handlers come off the old group and each of its signals before the switch, so a
                // replaced group no longer raises notifications here.
                if (_targets != null)
                {
                    _targets.PropertyChanged -= targets_PropertyChanged;
                    foreach (var targetSignal in _targets.Signals)
                    {
                        targetSignal.PropertyChanged -= signals_PropertyChanged;
                    }
                }

                _targets = value;
                if (_targets != null)
                {
                    _targets.PropertyChanged += targets_PropertyChanged;
                    foreach (var targetSignal in _targets.Signals)
                    {
                        targetSignal.PropertyChanged += signals_PropertyChanged;
                    }
                }

                OnPropertyChanged(nameof(CountColumn));
            }
        }

        public static double GetMinColumWidthOrValue(double columnWidthCandidate)
        {
            return columnWidthCandidate < MIN_PER_COLUMN_WIDTH ? MIN_PER_COLUMN_WIDTH : columnWidthCandidate;
        }

        /// <summary>
        /// Example: item A has a title of 50 with subtitles [10,12], and item B has a title of 20
        /// with none. The base starts at 12. A needs 50 over 2 columns, so the base becomes 25. B
        /// fits in 25, and the result is (int)25.2+1 = 26.
        /// </summary>
        public static double? DetermineBaseColumnWindth(IEnumerable<TitleWidth<double>>? titleItemArray)
        {
            if (titleItemArray == null)
            {
                return null;
            }

            if (!titleItemArray.Any())
            {
                return 0;
            }

            // The widest single subtitle across all items, taking 0 for items without subtitles.
            var maxBaseWidthSignal = titleItemArray
                .Max(t => t.SubtitleList is { Count: > 0 } ? t.SubtitleList.Max() : 0);

            foreach (var currentItem in titleItemArray)
            {
                // An item without subtitles still spans one column.
                var subtitlesCount = currentItem.SubtitleList is { Count: > 0 } ? currentItem.SubtitleList.Count() : 1;
                var maxColumnWidth = subtitlesCount * maxBaseWidthSignal;
                // The base only grows, and each later item is checked against the value raised by
                // the earlier ones.
                if (currentItem.Title > maxColumnWidth)
                {
                    maxBaseWidthSignal = Math.Round(currentItem.Title / subtitlesCount, 1);
                }
            }

            // Adds 0.2 before truncating and then adds 1, so 12.9 gives 14 and 12.7 gives 13.
            return (int)(maxBaseWidthSignal + 0.2) + 1;
        }

        public static IEnumerable<TitleWidth<string?>>? GetHierarchicalNames(IEnumerable<Tuple<string, string>>? titleItemArray)
        {
            if (titleItemArray == null)
            {
                return null;
            }

            var result = new List<TitleWidth<string?>>();
            
            // This starter is never added to result; it only gives the first row a title to
            // compare against.
            var lastCt = new TitleWidth<string?>
            {
                Title = "4jfhdl random for start"
            };
            
            foreach (var titleRow in titleItemArray)
            {
                // Only adjacent rows merge: titles A, A, B, A give the groups A, B and A again. A
                // row without a subtitle adds an empty string, so each group holds one subtitle
                // per row.
                if (lastCt.Title == titleRow.Item1)
                {
                    AddSubtitle(lastCt, titleRow.Item2);
                    continue;
                }
                
                lastCt = new TitleWidth<string?>();
                result.Add(lastCt);
                
                lastCt.Title = titleRow.Item1;
                AddSubtitle(lastCt, titleRow.Item2);
            }

            return result;
        }

        private static void AddSubtitle(TitleWidth<string?> ct, string? subtitle)
        {
            // Relies on SubtitleList already existing on the TitleWidth.
            ct.SubtitleList!.Add(subtitle);
        }

        private void signals_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on a signal, whatever its name, re-announces CountColumn.
            OnPropertyChanged(nameof(CountColumn));
        }

        private void targets_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(CountColumn));
        }
    }
}
