/*
 * Models a shuffle view: one target signal group and a list of source signal groups, filled either
 * from express nodes or from built-in debug data. ReadExpressContainer sends the target group node
 * to the existing target group and the source group list node to a new set of source groups. Each
 * group builds its Signal objects, and each Signal reads its identifier, label and origin
 * reference. A target signal points at a source signal by group and identifier through
 * SignalSource, and SignalStateColorTable maps the state of that reference to a color. The
 * periodic debug generators run on background threads that share _cycle, _periodicGeneration and
 * _lockPeriodic, and each generator calls StopPeriodic first so an older loop has ended, or ends
 * on its generation check, before the new one changes the groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Lanrotor.Common.Extensions;
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
    public partial class ShuffleViewPageItem : PageItem
    {
        /// <summary>
        /// Fixed for a group at construction and copied into each Signal, so every signal in a
        /// group has the same direction.
        /// </summary>
        public enum SignalType
        {
            Source,
            Target
        }

        /// <summary>
        /// Carried inside SignalSource, so it takes part in equality and hashing, and it is the key
        /// that SignalStateColorTable looks up.
        /// </summary>
        public enum SignalState
        {
            None,
            Pending,
            Confirmed,
            Error
        }
        /// <summary>
        /// Mutable per-state color map; the page item creates its own instance, so changing its
        /// colors leaves the shared Default instance as it is.
        /// </summary>
        public sealed class SignalStateColorTable
        {
            /// <summary>
            /// Shared instance built with the initial colors; setting a color on it changes it for
            /// every caller that reads Default.
            /// </summary>
            public static readonly SignalStateColorTable Default = new SignalStateColorTable();

            /// <summary>
            /// Starts with one entry for each of the four states; the indexer setter can overwrite
            /// them or add an entry for a cast enum value outside the declared set.
            /// </summary>
            private readonly IDictionary<SignalState, ColorArgb> _colors = new Dictionary<SignalState, ColorArgb>
        {
            { SignalState.None, ColorArgb.FromArgb(0xFF, 0x00, 0x00, 0x00) },
            { SignalState.Error, ColorArgb.FromArgb(0xFF, 0xCC, 0x00, 0x00) },
            { SignalState.Pending, ColorArgb.FromArgb(0xFF, 0x00, 0xCC, 0x00) },
            { SignalState.Confirmed, ColorArgb.FromArgb(0xFF, 0x00, 0x00, 0xCC) },
        };

            /// <summary>
            /// Reads fall back to ColorArgb.Black for any state without an entry, so a state value
            /// read from express that is out of range still draws.
            /// </summary>
            public ColorArgb this[SignalState state]
            {
                get
                {
                    // The initial value is overwritten by TryGetValue either way; only the return
                    // path decides the result.
                    ColorArgb color = new ColorArgb();
                    if (_colors.TryGetValue(state, out color)) return color;
                    return ColorArgb.Black;
                }

                // Adds the entry when missing and replaces it otherwise; no change notification is
                // raised here.
                set { _colors[state] = value; }
            }
        }

        /// <summary>
        /// Immutable reference from a signal to another signal, given as group, identifier and
        /// state. In the debug data, Group and Identifier match a source group's Rsn and a signal's
        /// Identifier within it.
        /// </summary>
        public struct SignalSource : IEquatable<SignalSource>
        {
            public readonly ulong Group;
            public readonly long Identifier;
            public readonly SignalState State;

            public SignalSource(ulong group, long identifier, SignalState state)
            {
                State = state;
                Group = group;
                Identifier = identifier;
            }

            /// <summary>
            /// Shifts and scales the fields, then truncates the long to int. Example: Group 1,
            /// Identifier 2, Confirmed (value 2) gives (128 × 23) + 8 + 2 = 2954. Equal values
            /// always give equal hashes because all three fields feed in.
            /// </summary>
            public override int GetHashCode()
            {
                return (int)(((long)Group << 7) * 23 + (Identifier << 2) + State.GetHashCode());
            }

            public override bool Equals(object obj)
            {
                // Only an exact boxed SignalSource matches; null or any other type returns false
                // before the cast is tried.
                if (obj != null && obj.GetType() == typeof(SignalSource))
                {
                    return ((SignalSource)obj).Equals(this);
                }

                return false;
            }

            public override string ToString()
            {
                return string.Format("SignalSource (Group = {0}, Id = {1}, State = {2})", Group, Identifier, State);
            }

            /// <summary>
            /// State is part of equality, so two references to the same group and identifier with
            /// different states are not equal.
            /// </summary>
            public bool Equals(SignalSource other)
            {
                return Group == other.Group
                    && Identifier == other.Identifier
                    && State == other.State;
            }
        }

        public sealed partial class Signal : ObservableObject
        {
            /// <summary>
            /// Position of the signal inside its group; set from express or from the constructor,
            /// and raises a change notification when it changes.
            /// </summary>
            private int _identifier;

            /// <summary>
            /// The toolkit generates a notifying Label property from this field; labels may hold a
            /// newline, null or an empty string, as the debug data shows.
            /// </summary>
            [ObservableProperty]
            private string _label;

            /// <summary>
            /// Backing field for Source. ReadExpress writes it directly in one branch, which raises
            /// no notification for Source.
            /// </summary>
            private SignalSource? _source;
            /// <summary>
            /// Backing field for Origin; stays null until ReadExpress runs on a signal that already
            /// has a Source.
            /// </summary>
            private SignalSource? _origin;

            /// <summary>
            /// Parent must be set before ReadExpress, because Type is taken from it. On this path
            /// Source is still null, so ReadExpress takes its first branch and leaves Origin unset.
            /// </summary>
            internal Signal(SignalGroup parent, ExpressNode node)
            {
                Parent = parent;
                Type = parent.SignalType;

                this.ReadExpress(node);
            }

            /// <summary>
            /// Used by the debug generators; Source and Label are set afterwards through object
            /// initializers.
            /// </summary>
            internal Signal(SignalGroup parent, int identifier)
            {
                Parent = parent;
                Type = parent.SignalType;
                Identifier = identifier;
            }

            public SignalGroup Parent { get; }

            public int Identifier
            {
                get { return _identifier; }
                private set { SetProperty(ref _identifier, value); }
            }
            public SignalType Type { get; }

            /// <summary>
            /// Whenever the new value points at the same group and identifier as Origin, the state
            /// stored in Origin wins over the state passed in. A null value is stored as is and
            /// still notifies.
            /// </summary>
            public SignalSource? Source
            {
                get { return _source; }
                set
                {
                    _source = value;
                    if (_source != null)
                    {
                        if (Origin != null)
                        {
                            var source = _source.Value;
                            var origin = Origin.Value;
                            // Example: with Origin (1, 4, Error), assigning (1, 4, Confirmed)
                            // stores (1, 4, Error); assigning (1, 5, Confirmed) is kept unchanged.
                            if (source.Group == origin.Group && source.Identifier == origin.Identifier)
                            {
                                _source = new SignalSource(source.Group, source.Identifier, Origin.Value.State); 
                            }
                        }
                    }
                    // Raised on every assignment, including a null one and one equal to the old
                    // value, unlike SetProperty, which only notifies when the value changes.
                    OnPropertyChanged();
                }
            }

            // Restored by express.
            public SignalSource? Origin
            {
                get { return _origin; }
                // SetProperty notifies only when the nullable value differs, using SignalSource
                // equality, so the state alone can trigger a change.
                private set { SetProperty(ref _origin, value); }
            }

            // Read from express.
            internal void ReadExpress(ExpressNode container)
            {
                // Each attribute is optional; a missing node leaves the current value, so a
                // partial node updates only what it carries.
                var node_Id = container[EExpress.SignalPath_Identifier];
                if (node_Id != null)
                {
                    // A node that has no numeric value yields -1, which becomes the identifier.
                    Identifier = ((int)node_Id.GetValueAsLong(-1));
                }

                var node_Label = container[EExpress.SignalPath_Label];
                if (node_Label != null)
                {
                    Label = (node_Label.GetValue<string>());
                }

                // Decides between first read and re-read: with no Source yet, the origin nodes
                // build a new Source; with one, they update it and also record it as Origin.
                var origin = Source;
                if (origin == null)
                {
                    var node_Source_Origin_State = container[EExpress.SignalPath_Origin_State];
                    var node_Source_Origin_Group = container[EExpress.SignalPath_Origin_Group];
                    var node_Source_Origin_Identifier = container[EExpress.SignalPath_Origin_Identifier];

                    // All three origin nodes must be present, or Source stays null; an unknown
                    // state number is cast as it stands and later draws in the fallback color.
                    if (node_Source_Origin_State != null && node_Source_Origin_Group != null && node_Source_Origin_Identifier != null)
                    {
                        // Goes through the Source setter, but Origin is still null here, so the
                        // state from the node is kept.
                        Source = new SignalSource(
                            node_Source_Origin_Group.GetValue<ulong>(), node_Source_Origin_Identifier.GetValueAsLong(-1),
                            (SignalState)(int)node_Source_Origin_State.GetValueAsLong(-1));
                    }
                }
                else
                {
                    // Each of group, identifier and state falls back to the current Source value
                    // when its node is missing, so the re-read can change a single field.
                    origin = Source;
                    _source = new SignalSource(container[EExpress.SignalPath_Origin_Group]?.GetValue<ulong>() ?? origin.Value.Group,
                        container[EExpress.SignalPath_Origin_Identifier]?.GetValueAsLong(-1) ?? origin.Value.Identifier,
                        (SignalState)(int)(container[EExpress.SignalPath_Origin_State]?.GetValueAsLong(-1) ?? (long)origin.Value.State));
                    // Origin and Source hold the same value after this, so later Source
                    // assignments to that group and identifier keep this state.
                    Origin = _source;
                }
            }
        }

        /// <summary>
        /// Observable container for one group of signals of one direction, with its Rsn and name;
        /// the page item owns one target group and a list of source groups.
        /// </summary>
        public sealed class SignalGroup : ObservableObject
        {
            private readonly ShuffleViewPageItem _parent;
            /// <summary>
            /// Set from express or debug data; the debug data matches it to the Group field of
            /// target SignalSource values.
            /// </summary>
            private ulong _rsn;
            private string _name;
            private readonly ObservableCollection<Signal> _signals = new ObservableCollection<Signal>();

            /// <summary>
            /// Creates an empty group with Rsn 0 and a null name; the page item constructor uses
            /// this for the target group.
            /// </summary>
            internal SignalGroup(ShuffleViewPageItem parent, SignalType type)
            {
                _parent = parent;
                this.SignalType = type;
            }

            /// <summary>
            /// Chains to the plain constructor first so SignalType is known before the signals read
            /// from the node are created.
            /// </summary>
            internal SignalGroup(ShuffleViewPageItem parent, SignalType type, ExpressNode container) : this(parent, type)
            {
                ReadExpress(container);
            }

            public ulong Rsn
            {
                get { return _rsn; }
                private set { SetProperty(ref _rsn, value); }
            }

            public string Name
            {
                get { return _name; }
                private set { SetProperty(ref _name, value); }
            }

            public SignalType SignalType { get; }

            /// <summary>
            /// Read-only view over the observable collection, so binders still see add and clear
            /// notifications while only this class changes it.
            /// </summary>
            public IReadOnlyList<Signal> Signals => _signals;

            /// <summary>
            /// Forwards to the owning page item, which raises RequestGroupInsertion with this group
            /// as Head.
            /// </summary>
            public void RaiseRequestGroupInsertionEvent()
            {
                _parent.RaiseRequestGroupInsertionEvent(this);
            }

            // Read from express.
            internal void ReadExpress(ExpressNode container)
            {
                
                // Rsn and Name are kept when their nodes are missing.
                var node_Rsn = container[EExpress.DisplayShuffleView_SignalGroup_Rsn];
                if (node_Rsn != null)
                {
                    Rsn = node_Rsn.GetValue<ulong>();
                }

                var node_Name = container[EExpress.DisplayShuffleView_SignalGroup_Name];
                if (node_Name != null)
                {
                    Name = node_Name.GetValue<string>();
                }

                var node_Signal_Path_List = container[EExpress.DisplayShuffleView_SignalGroup_SignalPath_List];

                // The signals are replaced only when the list node exists; without it the current
                // signals stay, and an empty list node clears them.
                if (node_Signal_Path_List != null)
                {
                    _signals.Clear();
                    foreach (var signal_path in node_Signal_Path_List)
                    {
                        // Each child node becomes a new signal whose constructor reads it, so
                        // signals from this path have a Source only when all three origin nodes
                        // are present.
                        _signals.Add(new Signal(this, signal_path));
                    }
                }
            }

            /// <summary>
            /// Replaces Rsn, name and all signals; the given signals are added in order and are not
            /// checked against this group as their Parent.
            /// </summary>
            internal void GenerateDebugData(ulong rsn, string name, IEnumerable<Signal> signals)
            {
                Rsn = rsn;
                Name = name;
                _signals.Clear();
                foreach (var i in signals)
                {
                    _signals.Add(i);
                }
            }

            /// <summary>
            /// Removes the signals but keeps Rsn and Name.
            /// </summary>
            internal void Clear()
            {
                _signals.Clear();
            }
        }

        /// <summary>
        /// Carries the group that asked for insertion; Head is set only at construction.
        /// </summary>
        public sealed class RequestGroupInsertionEventArgs : EventArgs
        {
            internal RequestGroupInsertionEventArgs(SignalGroup head)
            {
                Head = head;
            }

            public SignalGroup Head { get; private set; }
        }

        /// <summary>
        /// Raised through the Raise extension, with the page item as sender, when a group calls
        /// RaiseRequestGroupInsertionEvent.
        /// </summary>
        public event EventHandler<RequestGroupInsertionEventArgs> RequestGroupInsertion;

        /// <summary>
        /// Created once in the constructor and never replaced, so bindings to Targets stay valid;
        /// reading and debug data change its contents instead.
        /// </summary>
        private readonly ShuffleViewPageItem.SignalGroup _target;
        /// <summary>
        /// Replaced as a whole on each read or debug fill, by clearing it and adding new groups.
        /// </summary>
        private readonly ObservableCollection<SignalGroup> _source = new ObservableCollection<SignalGroup>();
        /// <summary>
        /// Held by a periodic generator thread for its whole loop; StopPeriodic takes it to wait
        /// for that loop to end.
        /// </summary>
        private readonly object _lockPeriodic = new object();

        /// <summary>
        /// The target group needs this instance as its parent, so it is built here rather than in a
        /// field initializer.
        /// </summary>
        protected internal ShuffleViewPageItem(DomObjectFactory factory, Panel panel) : base(factory, panel)
        {
            _target = new SignalGroup(this, SignalType.Target);
            // Each page item gets its own table, so color changes on one item leave others and the
            // Default table as they are.
            ColorTable = new SignalStateColorTable();
        }

        /// <summary>
        /// The value comes from GetSmartPageItemZIndex with this item.
        /// </summary>
        public override int ZIndex => GetSmartPageItemZIndex(this);
        public SignalGroup Targets => _target;

        public IReadOnlyList<SignalGroup> Sources => _source;

        public SignalStateColorTable ColorTable { get; }

        /// <summary>
        /// Called by a SignalGroup; passes the group as Head of the event arguments.
        /// </summary>
        public void RaiseRequestGroupInsertionEvent(SignalGroup source)
        {
            RequestGroupInsertion.Raise(this, new RequestGroupInsertionEventArgs(source));
        }

        /// <summary>
        /// Fills the target with eight signals and the sources with three groups of six signals
        /// each. Two targets share identifier 2, and two Error targets point at (1, 4).
        /// </summary>
        public void GenerateDebugData()
        {
            // Rsn 1000 and name "Stream (A)" are written over the existing target group, so
            // bindings to Targets see the new contents.
            _target.GenerateDebugData(1000, "Stream (A)", new[]
            {
                new Signal(_target, 0)
                {
                    Label = "Front\nL",
                    Source = new SignalSource(1, 0, SignalState.Confirmed)
                },
                new Signal(_target, 1)
                {
                    Label = "Front\nR",
                    Source = new SignalSource(1, 1, SignalState.Confirmed)
                },
                new Signal(_target, 2)
                {
                    Label = "Center",
                    Source = new SignalSource(1, 2, SignalState.Confirmed)
                },
                new Signal(_target, 2)
                {
                    Label = "Center1",
                    Source = new SignalSource(1, 2, SignalState.Confirmed)
                },
                new Signal(_target, 3)
                {
                    Label = "Surround\nLrrr",
                    Source = new SignalSource(1, 3, SignalState.Confirmed)
                },
                new Signal(_target, 4)
                {
                    Label = "Surround\nR",
                    Source = new SignalSource(1, 4, SignalState.Error)
                },
                new Signal(_target, 5)
                {
                    Label = "Surround\nRr",
                    Source = new SignalSource(1, 4, SignalState.Error)
                },
                new Signal(_target, 6)
                {
                    Label = "Sub",
                    Source = new SignalSource(2, 5, SignalState.Confirmed)
                },

            });

            // Source groups get Rsn 1, 2 and 3; target references use groups 1 and 2.
            var s1 = new SignalGroup(this, SignalType.Source);
            var s2 = new SignalGroup(this, SignalType.Source);
            var s3 = new SignalGroup(this, SignalType.Source);
            s1.GenerateDebugData(1, "MAZ", new[]
            {
                new Signal(s1, 0) { Label = "In_1" },
                new Signal(s1, 1) { Label = "In_2" },
                new Signal(s1, 2) { Label = "In_3" },
                new Signal(s1, 3) { Label = "In_4" },
                new Signal(s1, 4) { Label = "In_5" },
                new Signal(s1, 5) { Label = "In_6" },
            });
            s2.GenerateDebugData(2, "Other Long Label Example", new[]
            {
                new Signal(s2, 0) { Label = "I1" },
                new Signal(s2, 1) { Label = "I2" },
                new Signal(s2, 2) { Label = "I3" },
                new Signal(s2, 3) { Label = "I4" },
                new Signal(s2, 4) { Label = "I5" },
                new Signal(s2, 5) { Label = "I6" },
            });
            s3.GenerateDebugData(3, "Test", new[]
            {
                new Signal(s3, 0) { Label = "S3_001" },
                new Signal(s3, 1) { Label = "S3_002" },
                new Signal(s3, 2) { Label = "WWWWWWWW" },
                new Signal(s3, 3) { Label = "S3_004" },
                new Signal(s3, 4) { Label = "S3_005" },
                new Signal(s3, 5) { Label = "S3_006" },
            });

            // The groups are added after they are filled, so observers of Sources see complete
            // groups.
            _source.Clear();
            _source.Add(s1);
            _source.Add(s2);
            _source.Add(s3);
        }

        /// <summary>
        /// Same source groups as GenerateDebugData, with the target group emptied but keeping its
        /// Rsn and name.
        /// </summary>
        public void GenerateDebugData_TargetEmpty()
        {
            _target.Clear();

            var s1 = new SignalGroup(this, SignalType.Source);
            var s2 = new SignalGroup(this, SignalType.Source);
            var s3 = new SignalGroup(this, SignalType.Source);
            s1.GenerateDebugData(1, "MAZ", new[]
            {
                new Signal(s1, 0) { Label = "In_1" },
                new Signal(s1, 1) { Label = "In_2" },
                new Signal(s1, 2) { Label = "In_3" },
                new Signal(s1, 3) { Label = "In_4" },
                new Signal(s1, 4) { Label = "In_5" },
                new Signal(s1, 5) { Label = "In_6" },
            });
            s2.GenerateDebugData(2, "Other Long Label Example", new[]
            {
                new Signal(s2, 0) { Label = "I1" },
                new Signal(s2, 1) { Label = "I2" },
                new Signal(s2, 2) { Label = "I3" },
                new Signal(s2, 3) { Label = "I4" },
                new Signal(s2, 4) { Label = "I5" },
                new Signal(s2, 5) { Label = "I6" },
            });
            s3.GenerateDebugData(3, "Test", new[]
            {
                new Signal(s3, 0) { Label = "S3_001" },
                new Signal(s3, 1) { Label = "S3_002" },
                new Signal(s3, 2) { Label = "WWWWWWWW" },
                new Signal(s3, 3) { Label = "S3_004" },
                new Signal(s3, 4) { Label = "S3_005" },
                new Signal(s3, 5) { Label = "S3_006" },
            });

            _source.Clear();
            _source.Add(s1);
            _source.Add(s2);
            _source.Add(s3);
        }

        /// <summary>
        /// Leaves no source groups while the target signals still refer to group 1 and 2.
        /// </summary>
        public void GenerateDebugData_Source_Empty()
        {
            _source.Clear();
            _target.GenerateDebugData(1000, "Stream (A)", new[]
            {
                new Signal(_target, 0)
                {
                    Label = "Front\nL",
                    Source = new SignalSource(1, 0, SignalState.Confirmed)
                },
                new Signal(_target, 1)
                {
                    Label = "Front\nR",
                    Source = new SignalSource(1, 1, SignalState.Confirmed)
                },
                new Signal(_target, 2)
                {
                    Label = "Center",
                    Source = new SignalSource(1, 2, SignalState.Confirmed)
                },
                new Signal(_target, 2)
                {
                    Label = "Center1",
                    Source = new SignalSource(1, 2, SignalState.Confirmed)
                },
                new Signal(_target, 3)
                {
                    Label = "Surround\nLrrr",
                    Source = new SignalSource(1, 3, SignalState.Confirmed)
                },
                new Signal(_target, 4)
                {
                    Label = "Surround\nR",
                    Source = new SignalSource(1, 4, SignalState.Error)
                },
                new Signal(_target, 5)
                {
                    Label = "Surround\nRr",
                    Source = new SignalSource(1, 4, SignalState.Error)
                },
                new Signal(_target, 6)
                {
                    Label = "Sub",
                    Source = new SignalSource(2, 5, SignalState.Confirmed)
                },

            });
        }


        /// <summary>
        /// Builds 64 target signals and 8 source groups of 8 signals, after stopping any periodic
        /// generator so it does not overwrite this data.
        /// </summary>
        public void GenerateDebugData_64()
        {
            StopPeriodic();
            var signals = new List<Signal>();
            // n is the title number shown in the label and starts at -1 so the first step makes it
            // 0; mode picks how n advances.
            int n = -1;
            int mode = 1;
            for (int i = 0; i < 64; i++)
            {
                var signal = new Signal(_target, i);
                // Trace: i=0 gives n 0 and mode 2; i=1 and i=3 raise n to 1 and 2, and i=3 moves
                // to mode 3; i=6 raises n to 3 and returns to mode 1; i=7 gives n 4. So the labels
                // run T 0, T 1, T 1, T 2, T 2, T 2, T 3, T 4.
                switch (mode)
                {
                    case 1:
                        n++;
                        mode++;
                        break;
                    case 2:
                        if (i % 2 != 0) n++;
                        if (i % 3 == 0) mode++;
                        break;
                    case 3:
                        if (i % 6 == 0)
                        {
                            n++;
                            mode = 1;
                        }
                        break;
                }
                signal.Label = "T " + n + "\nLabel " + i.ToString();
                // Both values equal i modulo 8, so target i points at group i%8, signal i%8; odd i
                // get Error, even i get Confirmed.
                var rnd1 = i % 8;
                var rnd2 = i % 8;
                signal.Source = new SignalSource((ulong)rnd1, rnd2, i % 2 != 0 ? SignalState.Error : SignalState.Confirmed);
                signals.Add(signal);
            }
            _target.GenerateDebugData(1000, "Stream (A)", signals);
            _source.Clear();
            // Source groups get Rsn 0 to 7, matching the groups the targets reference.
            for (int i = 0; i < 8; i++)
            {
                var group = new SignalGroup(this, SignalType.Source);
                var signals2 = new Signal[]
                {
                    new Signal(group, 0) { Label = $"WWWWWWWW {i} {0}" },
                    new Signal(group, 1) { Label = $"WWWWWWWW {i} {1}" },
                    new Signal(group, 2) { Label = $"WWWWWWWW {i} {2}" },
                    new Signal(group, 3) { Label = $"WWWWWWWW {i} {3}" },
                    new Signal(group, 4) { Label = $"WWWWWWWW {i} {4}" },
                    new Signal(group, 5) { Label = $"WWWWWWWW {i} {5}" },
                    new Signal(group, 6) { Label = $"WWWWWWWW {i} {6}" },
                    new Signal(group, 7) { Label = $"WWWWWWWW {i} {7}" },
                };
                group.GenerateDebugData((ulong)i, $"SignalGroup {i}", signals2);
                _source.Add(group);
            }
            // Raises a property-change notification named PageItem so listeners redraw after the
            // bulk change.
            OnPropertyChanged(nameof(PageItem));
        }


        /// <summary>
        /// Target labels cover the cases without a newline, with a leading newline, null and empty,
        /// to check label layout.
        /// </summary>
        public void GenerateDebugData_TargetLabel_1()
        {
            _source.Clear();
            _target.GenerateDebugData(1000, "Stream (A)", new[]
            {
                new Signal(_target, 0)
                {
                    Label = "T_0\nL_0",
                    Source = new SignalSource(1, 0, SignalState.Confirmed)
                },
                new Signal(_target, 1)
                {
                    Label = "NoLabel",
                    Source = new SignalSource(1, 2, SignalState.Confirmed)
                },
                new Signal(_target, 2)
                {
                    Label = "\nOnlyLabel",
                    Source = new SignalSource(1, 2, SignalState.Confirmed)
                },
                new Signal(_target, 3)
                {
                    Label = "<-onlyLabel",
                    Source = new SignalSource(1, 2, SignalState.Confirmed)
                },
                new Signal(_target, 4)
                {
                    Label = "null->",
                    Source = new SignalSource(1, 2, SignalState.Confirmed)
                },
                new Signal(_target, 5)
                {
                    Label = null,
                    Source = new SignalSource(1, 3, SignalState.Confirmed)
                },
                new Signal(_target, 6)
                {
                    Label = "empty->",
                    Source = new SignalSource(1, 4, SignalState.Error)
                },
                new Signal(_target, 7)
                {
                    Label = string.Empty,
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
            });
            // Replaces the sources with a single group of Rsn 1 and identifiers 0 to 5, the group
            // the targets refer to.
            SetSource_One_0_5(1);
            OnPropertyChanged(nameof(PageItem));
        }

        /// <summary>
        /// Target labels repeat title lines for neighboring signals, as in T_3, T_4 and T_5, and
        /// end with a title longer than its label.
        /// </summary>
        public void GenerateDebugData_TargetLabel_2()
        {
            _source.Clear();
            _target.GenerateDebugData(1000, "Stream (A)", new[]
            {
                new Signal(_target, 0)
                {
                    Label = "T_0\nL_0",
                    Source = new SignalSource(1, 0, SignalState.Confirmed)
                },
                new Signal(_target, 1)
                {
                    Label = "Title_1\nL_1",
                    Source = new SignalSource(1, 1, SignalState.Confirmed)
                },
                new Signal(_target, 2)
                {
                    Label = "T_2\nLabel_2",
                    Source = new SignalSource(1, 2, SignalState.Confirmed)
                },
                new Signal(_target, 3)
                {
                    Label = "T_3\nL_3",
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
                new Signal(_target, 4)
                {
                    Label = "T_3\nL_4",
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
                new Signal(_target, 5)
                {
                    Label = "T_4\nL_5",
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
                new Signal(_target, 6)
                {
                    Label = "T_4\nL_6",
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
                new Signal(_target, 7)
                {
                    Label = "T_4\nL_7",
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
                new Signal(_target, 8)
                {
                    Label = "T_5\nL_8",
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
                new Signal(_target, 9)
                {
                    Label = "T_5\nL_9",
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
                new Signal(_target, 10)
                {
                    Label = "T_5\nL_10",
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
                new Signal(_target, 11)
                {
                    Label = "T_5\nL_11",
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
                new Signal(_target, 12)
                {
                    Label = "Target_MoreThanLabel_12\nL_12",
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
                new Signal(_target, 13)
                {
                    Label = "Target_MoreThanLabel_12\nL_12",
                    Source = new SignalSource(1, 5, SignalState.Confirmed)
                },
            });
            SetSource_One_0_5(1);
            OnPropertyChanged(nameof(PageItem));
        }

        /// <summary>
        /// Starts a background loop that replaces the source group and the target signals every
        /// period milliseconds until StopPeriodic or a newer start.
        /// </summary>
        public void GenerateDebugData_period(int period = 1000)
        {
            StopPeriodic();
            // Clamps the period to 100–5000 ms; for example 50 becomes 100 and 8000 becomes 5000.
            if (period < 100) period = 100;
            if (period > 5000) period = 5000;

            _cycle = true;
            // This run's number; a thread ends, and its posts do nothing, once a later start
            // raises _periodicGeneration.
            int generation = ++_periodicGeneration;
            // The collections are changed on the thread that started the generator, where the
            // views bound to them read them.
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            // The loop builds the new groups on this thread and only hands the swap to the
            // captured context.
            Thread th = new Thread(() =>
            {
                lock (_lockPeriodic)
                {
                    // The flag is set before the thread starts, and a newer start changes the
                    // generation, so a thread that gets the lock late ends at once.
                    int n = 0;
                    // n cycles 0 to 5 and is used both in labels and as the target identifier
                    // references.
                    while (_cycle && generation == _periodicGeneration)
                    {
                        // Declared inside the loop, so each posted callback keeps the counter of
                        // its own pass even if it runs after n has moved on.
                        string n_str = "_" + n.ToString();
                        var s1 = new SignalGroup(this, SignalType.Source);
                        s1.GenerateDebugData(1, "MAZ", new[]
                        {
                            new Signal(s1, 0) { Label = $"In{n_str}" },
                            new Signal(s1, 1) { Label = $"In{n_str}" },
                            new Signal(s1, 2) { Label = $"In{n_str}" },
                            new Signal(s1, 3) { Label = $"In{n_str}" },
                            new Signal(s1, 4) { Label = $"In{n_str}" },
                            new Signal(s1, 5) { Label = $"In{n_str}" },
                        });

                        // Fresh Signal objects each pass, so their Origin is null and the Source
                        // setter keeps the given states.
                        var targets = new[]
                        {
                            new Signal(_target, 0)
                            {
                                Label = $"Front\nL{n_str}",
                                Source = new SignalSource(1, n, SignalState.Confirmed)
                            },
                            new Signal(_target, 1)
                            {
                                Label = $"Front\nR{n_str}",
                                Source = new SignalSource(1, n, SignalState.Confirmed)
                            },
                            new Signal(_target, 2)
                            {
                                Label = $"Center{n_str}",
                                Source = new SignalSource(1,  n, SignalState.Confirmed)
                            },
                            new Signal(_target, 2)
                            {
                                Label = $"Center1{n_str}",
                                Source = new SignalSource(1, n, SignalState.Confirmed)
                            },
                            new Signal(_target, 3)
                            {
                                Label = $"Surround\nLrrr{n_str}",
                                Source = new SignalSource(1, n, SignalState.Confirmed)
                            },
                            new Signal(_target, 4)
                            {
                                Label = $"Surround\nR{n_str}",
                                Source = new SignalSource(1, n, SignalState.Error)
                            },
                            new Signal(_target, 5)
                            {
                                Label = $"Surround\nRr{n_str}",
                                Source = new SignalSource(1, n, SignalState.Error)
                            },
                            
                        };
                        // A post that arrives after a stop or a newer start changes nothing.
                        context.Post(_ =>
                        {
                            // Checks the flag and generation again on the context thread, because
                            // the post may run after a stop or restart.
                            if (!_cycle || generation != _periodicGeneration) return;
                            _source.Clear();
                            _source.Add(s1);
                            _target.GenerateDebugData(1000, "Stream (A)" + n_str, targets);
                            OnPropertyChanged(nameof(PageItem));
                        }, null);
                        // The thread holds _lockPeriodic while sleeping, so StopPeriodic can wait
                        // up to one period for this loop to end.
                        Thread.Sleep(period);
                        n++;
                        // Wraps to 0 after 5, matching source identifiers 0 to 5 in the MAZ group.
                        if (n > 5) n = 0;
                    }
                }
            });
            // Background, so a running generator does not keep the process alive.
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Loop flag shared with the generator threads; set by each start and cleared by
        /// StopPeriodic.
        /// </summary>
        private bool _cycle;
        /// <summary>
        /// Start counter; each generator captures its value and ends once a later start has changed
        /// it.
        /// </summary>
        private volatile int _periodicGeneration;
        /// <summary>
        /// Keeps the same signal objects and moves each target's Source identifier from 0 to 5
        /// every period, to exercise state and reference changes on existing items.
        /// </summary>
        public void GenerateDebugData_PeriodicChangeCrossItemState(int period = 1000)
        {
            StopPeriodic();
            if (period < 100) period = 100;
            if (period > 5000) period = 5000;
            _cycle = true;
            int generation = ++_periodicGeneration;
            // Source group Rsn 1 with identifiers 0 to 5 gives every target reference a matching
            // source.
            SetSource_One_0_5(1);
            // Each target starts at (1, 1), and each has a Source, which the loop below relies on
            // when it reads Source.Value.
            _target.GenerateDebugData(1000, "Stream (A)", new[]
            {
                new Signal(_target, 0)
                {
                    Label = "Front\nL",
                    Source = new SignalSource(1, 1, SignalState.Confirmed)
                },
                new Signal(_target, 1)
                {
                    Label = "Front\nR",
                    Source = new SignalSource(1, 1, SignalState.Confirmed)
                },
                new Signal(_target, 2)
                {
                    Label = "Center",
                    Source = new SignalSource(1, 1, SignalState.Confirmed)
                },
                new Signal(_target, 2)
                {
                    Label = "Center1",
                    Source = new SignalSource(1, 1, SignalState.Confirmed)
                },
                new Signal(_target, 3)
                {
                    Label = "Surround\nLrrr",
                    Source = new SignalSource(1, 1, SignalState.Confirmed)
                },
                new Signal(_target, 4)
                {
                    Label = "Surround\nR",
                    Source = new SignalSource(1, 1, SignalState.Error)
                },
                new Signal(_target, 5)
                {
                    Label = "Surround\nRr",
                    Source = new SignalSource(1, 1, SignalState.Error)
                },
            });

            // Unlike GenerateDebugData_period, this loop changes the signals and raises
            // notifications on its own thread instead of posting to a context.
            Thread th = new Thread(() =>
            {
                lock (_lockPeriodic)
                {
                    int n = 0;
                    while (_cycle && generation == _periodicGeneration)
                    {
                        // Keeps group and state and changes only the identifier; since Origin is
                        // null here, the setter stores the state as given.
                        foreach (var signal in _target.Signals)
                        {
                            var src = signal.Source.Value;
                            signal.Source = new SignalSource(src.Group, n, src.State);
                        }

                        // Notifies once per pass after all targets are updated, on the generator
                        // thread.
                        OnPropertyChanged(nameof(PageItem));
                        Thread.Sleep(period);
                        n++;
                        if (n > 5) n = 0;
                    }
                }
            });
            // Notifies for the initial data before the thread starts its first pass.
            OnPropertyChanged(nameof(PageItem));
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Shared helper that replaces all sources with one MAZ group of six signals, identifiers 0
        /// to 5, and the given Rsn.
        /// </summary>
        private void SetSource_One_0_5(ulong rsn)
        {
            var s1 = new SignalGroup(this, SignalType.Source);
            s1.GenerateDebugData(rsn, "MAZ", new[]
            {
                new Signal(s1, 0) { Label = "In_1" },
                new Signal(s1, 1) { Label = "In_2" },
                new Signal(s1, 2) { Label = "In_3" },
                new Signal(s1, 3) { Label = "In_4" },
                new Signal(s1, 4) { Label = "In_5" },
                new Signal(s1, 5) { Label = "In_6" },
            });

            // Clearing first makes the single new group the only source.
            _source.Clear();
            _source.Add(s1);
        }

        /// <summary>
        /// Clears the loop flag, then waits until any running generator thread leaves its loop and
        /// releases _lockPeriodic.
        /// </summary>
        public void StopPeriodic()
        {
            _cycle = false;
            // The empty body is intended: acquiring the lock is the wait. Calling this from inside
            // a generator thread would re-enter the lock rather than block.
            lock (_lockPeriodic)
            {
            }
        }

        /// <summary>
        /// Empties target signals and source groups; the target keeps its Rsn and name, and a
        /// running generator can fill them again.
        /// </summary>
        public void Clear()
        {
            _target.Clear();
            _source.Clear();
        }

        /// <summary>
        /// Returns true for the two shuffle-view containers it handles and lets the base class
        /// handle all other nodes.
        /// </summary>
        protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
        {
            switch (node.Id)
            {
                // Reads into the existing target group, so its identity stays the same and only
                // attributes present in the node change.
                case EExpress.Element_DisplayShuffleView_TargetGroup:
                    ReadTargetGroup(node);
                    return true;

                // Replaces every source group with groups built from the list's child nodes.
                case EExpress.Element_DisplayShuffleView_SourceGroupList:
                    ReadSourceGroupCollection(node);
                    return true;
            }
            return base.ReadExpressContainer(node, context);
        }

        /// <summary>
        /// Position is handled here and notified explicitly; other attributes go to the base class.
        /// </summary>
        protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
        {
            switch (node.Id)
            {
                case EExpress.Element_PageItem_Position:
                    // The node value is read directly as an IntegerRect.
                    Position = node.GetValue<IntegerRect>();
                    OnPropertyChanged(nameof(Position));
                    return true;
            }

            return base.ReadExpressAttribute(node, context);
        }

        /// <summary>
        /// Notifies binders of ColorTable so they redraw after its colors change; the table itself
        /// raises no notification.
        /// </summary>
        private void RaiseSignalStateColorsChanged()
        {
            OnPropertyChanged(nameof(ColorTable));
        }

        /// <summary>
        /// Clearing first means an empty list node leaves no source groups.
        /// </summary>
        private void ReadSourceGroupCollection(ExpressNode container)
        {
            // Any groups already shown, including debug data, are dropped before the new ones are
            // read.
            _source.Clear();
            foreach (ExpressNode node in container)
            {
                _source.Add(new SignalGroup(this, SignalType.Source, node));
            }
        }

        /// <summary>
        /// Delegates to SignalGroup.ReadExpress, which keeps the target's current signals when the
        /// node has no signal list.
        /// </summary>
        private void ReadTargetGroup(ExpressNode container)
        {
            _target.ReadExpress(container);
        }
    }
}
