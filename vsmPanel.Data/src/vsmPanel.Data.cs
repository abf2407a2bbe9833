/*
 * Builds in-memory data objects from server express nodes and keeps them in holders keyed by rsn.
 * Each DataObject subclass overrides ReadExpressAttribute to copy the attributes it knows into its
 * properties, returning true when it handled one and passing the rest to the base class.
 * GadgetHolder and LayerInfoPoolHandleHolder create an entry the first time an rsn appears and
 * re-read the same instance afterwards. GadgetHolder also collects new and refreshed gadgets
 * between reads and reports them in one EntriesUpdate event when EndUpdate is called.
 * PpmDataDispatcher is separate from the holders: it keeps only the latest timestamped value per
 * gadget rsn, guarded by a lock, for callers on other threads. Every Accept method hands the
 * object to the matching visitor overload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lanrotor.Common.Validation;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;
using vsmPanel.Lib.Collections;
using vsmPanel.Transport;

namespace vsmPanel.Data
{
    /// <summary>
    /// System configuration
    /// </summary>
    public class Gadget : DataObject
    {
        /// <summary>
        /// Separates a label from its number inside one enum map line, for example "Low\t3". The
        /// presence of this character anywhere in the text is what marks the text as an enum map.
        /// </summary>
        private const char EnumMapPairSeparator = '\t';
        /// <summary>
        /// Splits multi-line attribute text into separate lines. It is used both for enum map lines
        /// and for the two-part strings that AdjustString merges.
        /// </summary>
        private const char LineSeparator = '\n';

        /// <summary>
        /// The owning holder is stored as given and is not checked for null.
        /// </summary>
        public Gadget( GadgetHolder owner )
        {
            Owner = owner;
        }

        public GadgetHolder Owner { get; }

        public string Title
        {
            get { return _title; }
            private set { SetProperty( ref _title, value ); }
        }
        public int Value
        {
            get { return _value; }
            private set { SetProperty( ref _value, value ); }
        }
        public string Values
        {
            get { return _values; }
            private set { SetProperty( ref _values, value ); }
        }
        public string ValueDv
        {
            get { return _valueDv; }
            private set { SetProperty( ref _valueDv, value ); }
        }
        public byte[] ByteValues
        {
            get { return _byteValues; }
            private set { SetProperty( ref _byteValues, value ); }
        }
        public Dictionary<int, string> EnumMap
        {
            get { return _enumMap; }
            private set { SetProperty( ref _enumMap, value ); }
        }
        public int Type
        {
            get { return _type; }
            private set { SetProperty( ref _type, value ); }
        }
        public string Format
        {
            get { return _format; }
            private set { SetProperty( ref _format, value ); }
        }
        public string MinDv
        {
            get { return _minDv; }
            private set { SetProperty( ref _minDv, value ); }
        }
        public string MaxDv
        {
            get { return _maxDv; }
            private set { SetProperty( ref _maxDv, value ); }
        }
        public bool IsWrite
        {
            get { return _isWrite; }
            private set { SetProperty( ref _isWrite, value ); }
        }
        public bool IsCommand
        {
            get { return _isCommand; }
            private set { SetProperty( ref _isCommand, value ); }
        }
        public bool HasDefault
        {
            get { return _hasDefault; }
            private set { SetProperty( ref _hasDefault, value ); }
        }
        public int Min
        {
            get { return _min; }
            private set { SetProperty( ref _min, value ); }
        }
        public int Max
        {
            get { return _max; }
            private set { SetProperty( ref _max, value ); }
        }
        public int Factor
        {
            get { return _factor; }
            private set { SetProperty( ref _factor, value ); }
        }
        public bool IsOnline
        {
            get { return _isOnline; }
            private set { SetProperty( ref _isOnline, value ); }
        }

        /// <summary>
        /// Double dispatch: the compiler picks the visitor's Gadget overload, so visitors need no
        /// type tests.
        /// </summary>
        public override TResult Accept<TState, TResult>( IDataObjectVisitor<TState, TResult> visitor,
            TState state )
        {
            return visitor.Visit( this, state );
        }
        protected override bool ReadExpressAttribute( ExpressNode node )
        {
            switch( node.Id )
            {
                case EExpress.wdTitle:
                    // Each case copies one attribute through the private setter. Attributes
                    // missing from a node leave the earlier value in place, so a refresh only
                    // updates what it carries.
                    Title = node.GetValue<string>();
                    break;
                case EExpress.wdCy:
                    Value = node.GetValue<int>();
                    break;
                case EExpress.wdString:
                    // Binary string data goes only to ByteValues. Values and EnumMap keep whatever
                    // they held before.
                    if (node.Type == EExpress.Binary)
                    {
                        ByteValues = node.GetValue<byte[]>();
                        break;
                    }

                    string values = node.GetValue<string>();
                    Dictionary<int, string> enumMap = null;
                    // When the text is an enum map, Values is rebuilt from the labels alone,
                    // joined by newlines, and the numbers are kept only in EnumMap. Text without a
                    // tab is stored unchanged, and EnumMap keeps any map from an earlier read.
                    if( ParseEnumMapEntries( values, out enumMap ) )
                    {
                        values = string.Join( "\n", enumMap.Values.ToArray() );

                        EnumMap = enumMap;
                    }
                    Values = values;
                    break;
                case EExpress.wdCyDv:
                    // The displayed value, minimum and maximum go through AdjustString, so a
                    // two-line value becomes one line before it is stored.
                    ValueDv = AdjustString(node.GetValue<string>());
                    break;
                case EExpress.wdType:
                    Type = node.GetValue<int>();
                    break;
                case EExpress.wdFormat:
                    Format = node.GetValue<string>();
                    break;
                case EExpress.wdFactor:
                    Factor = node.GetValue<int>();
                    break;
                case EExpress.wdMinDv:
                    MinDv = AdjustString( node.GetValue<string>() );
                    break;
                case EExpress.wdMaxDv:
                    MaxDv = AdjustString( node.GetValue<string>() );
                    break;
                case EExpress.wdRW:
                    IsWrite = node.GetValue<bool>();
                    break;
                case EExpress.wdIsCommand:
                    IsCommand = node.GetValue<bool>();
                    break;
                case EExpress.wdHasDefault:
                    HasDefault = node.GetValue<bool>();
                    break;
                case EExpress.wdMin:
                    Min = node.GetValue<int>();
                    break;
                case EExpress.wdMax:
                    Max = node.GetValue<int>();
                    break;
                case EExpress.wdIsOnline:
                    IsOnline = node.GetValue<bool>();
                    break;
                default:
                    // Unknown ids go to the base reader, and its return value tells the caller
                    // whether the attribute was handled.
                    return base.ReadExpressAttribute( node );
            }
            return true;
        }
        /// <summary>
        /// Merges a two-line value into one line. The first line is a template, and every "°" in it
        /// is replaced by the second line. For example, "25°\nK" gives "25K". Empty lines are
        /// ignored, and lines after the second are dropped. Null, an empty string, or text with
        /// only one non-empty line is returned exactly as it came in, including any newlines.
        /// </summary>
        string AdjustString( string value )
        {
            if(string.IsNullOrEmpty(value))
            {
                return value;
            }
            var text = value.Split(new[] { LineSeparator }, StringSplitOptions.RemoveEmptyEntries);
            if( text.Length > 1 )
            {
                value = text[ 0 ].Replace( "°", text[ 1 ] );
            }
            return value;
        }
        /// <summary>
        /// Returns false and a null map when the text has no tab. Otherwise every non-empty line
        /// becomes one dictionary entry, keyed by its number. ToDictionary throws ArgumentException
        /// if two lines produce the same key. This includes any two lines that fall back to key 0
        /// in ParseEnumMapEntry.
        /// </summary>
        bool ParseEnumMapEntries( string mapString, out Dictionary<int, string> map )
        {
            var result = false;
            // A tab character is used to recognize an enum labels map,
            // the vsmTableSkin uses it for dropdowns on table cells.
            if( !mapString.Contains( EnumMapPairSeparator ) )
            {
                map = null;
            }
            else
            {
                var mapEntries = mapString.Split( new[] { LineSeparator }, StringSplitOptions.RemoveEmptyEntries );
                map = mapEntries
                    .Where( ( token ) => token.Length > 0 )
                    .Select( ( token ) => ParseEnumMapEntry( token ) )
                    .ToDictionary( ( pair ) => pair.Key, ( pair ) => pair.Value );

                result = true;
            }
            return result;
        }
        KeyValuePair<int, string> ParseEnumMapEntry( string mapEntry )
        {
            try
            {
                // The split is limited to two parts, so only the first tab separates the fields.
                // Any later tabs stay part of the number text.
                var splitted = mapEntry.Split( new[] { EnumMapPairSeparator }, 2 );
                if( splitted.Length == 2 )
                {
                    // The key is the text after the tab, converted with ToInteger, and the value
                    // is the label before it. So "Low\t3" maps the converted "3" to "Low".
                    return new KeyValuePair<int, string>( splitted[ 1 ].ToInteger(0), splitted[ 0 ] );
                }
            }
            catch( ArgumentOutOfRangeException )
            {
                // This error message is thrown
                // when the string to split is empty
                // and the IndexOf function
                // is called for a wrong substring.
                // Occasionally, this strange thing happens
                // when a gadget map is generated
                // for VMS Version < T7.0.
            }
            // Reached when a line has no tab or the split threw. Such lines become key 0 with an
            // empty label.
            return new KeyValuePair<int, string>(0, string.Empty);
        }
        string _title;
        int _value;
        string _values;
        string _valueDv;
        byte[] _byteValues;
        int _type;
        Dictionary<int, string> _enumMap;
        string _format;
        string _minDv;
        string _maxDv;
        bool _isWrite;
        bool _isCommand;
        bool _hasDefault;
        int _min;
        int _max;
        int _factor;
        /// <summary>
        /// Starts as true, so a gadget counts as online until a wdIsOnline attribute says
        /// otherwise.
        /// </summary>
        bool _isOnline = true;
    }

    /// <summary>
    /// Holds every gadget by rsn and turns the reads made between two EndUpdate calls into one
    /// EntriesUpdate event.
    /// </summary>
    public sealed class GadgetHolder : ObservableEntryHolder<Gadget>
    {
        /// <remarks>Only accessed on Ppm thread.</remarks>
        readonly IDictionary<ulong, Gadget> _gadgets = new ReferenceHash<ulong, Gadget>();
        /// <summary>
        /// Both pending lists are created on first use and handed over in EndUpdate. A null list
        /// means nothing of that kind happened since the last EndUpdate.
        /// </summary>
        List<Gadget> _newEntries;
        List<Gadget> _refreshedEntries;

        /// <summary>
        /// Looks up the gadget by node.Rsn. An unknown rsn yields null, which leads to creating a
        /// gadget, storing it and queuing it as new. A known rsn re-reads the same instance and
        /// queues it as refreshed. A gadget read twice before EndUpdate is queued twice in the
        /// refreshed list. The gadget is registered before ReadExpress runs, so its attributes are
        /// filled in after it is already reachable through the indexer.
        /// </summary>
        public Gadget ReadGadget( ExpressNode node, IRefreshableCollector collector )
        {
            // Only gadget container nodes may be passed; any other node id fails this argument
            // contract.
            Contract.Argument( node.Id == EExpress.ecSite_Gadget, "Id" );
            var rsn = node.Rsn;
            var gadget = _gadgets[ rsn ];
            if( gadget == null )
            {
                if( _newEntries == null )
                {
                    _newEntries = new List<Gadget>();
                }
                gadget = new Gadget( this );
                _gadgets[ rsn ] = gadget;
                _newEntries.Add( gadget );
            }
            else
            {
                if( _refreshedEntries == null )
                {
                    _refreshedEntries = new List<Gadget>();
                }
                _refreshedEntries.Add( gadget );
            }
            gadget.ReadExpress( node, collector );
            return gadget;
        }

        #region IEntryHolder<Gadget> Members

        /// <summary>
        /// Counts stored gadgets, not pending ones, so a gadget counts as soon as ReadGadget stores
        /// it.
        /// </summary>
        public override int EntryCount { get { return _gadgets.Count; } }
        public override Gadget this[ulong rsn] { get { return _gadgets[ rsn ]; } }
        public override void Clear()
        {
            // Removes the stored gadgets only. Pending new or refreshed lists stay until the next
            // EndUpdate.
            _gadgets.Clear();
        }
        public override void RemoveLocal( IEnumerable<ulong> rsns )
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ITransactionalCollectionUpdate<Gadget> Members

        /// <summary>
        /// Raises the event only when at least one list has entries. It passes the lists
        /// themselves, so either may be null, and removed entries are always null here. Both
        /// references are then dropped, so the event arguments become the sole owner of the lists,
        /// and the next batch starts with fresh lists.
        /// </summary>
        public override void EndUpdate()
        {
            if( ( _newEntries != null && _newEntries.Any() ) ||
                ( _refreshedEntries != null && _refreshedEntries.Any() ) )
            {
                OnEntriesUpdate( new EntriesUpdateEventArgs<Gadget>( _newEntries, _refreshedEntries, null ) );
            }

            _newEntries = null;
            _refreshedEntries = null;
        }

        #endregion

        #region IEnumerable<Gadget> Members

        /// <summary>
        /// Enumerates the live dictionary values. Changing the holder during enumeration, for
        /// example through ReadGadget or Clear, can invalidate the enumerator.
        /// </summary>
        public override IEnumerator<Gadget> GetEnumerator()
        {
            return _gadgets.Values.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Carries the lists of one update batch by reference. Any of the three may be null when that
    /// kind of change did not occur, so handlers must check before iterating.
    /// </summary>
    public class EntriesUpdateEventArgs<T> : EventArgs
    {
        public EntriesUpdateEventArgs( IList<T> newEntries, IList<T> refreshedEntries, IList<T> removedEntries )
        {
            NewEntries = newEntries;
            RefreshedEntries = refreshedEntries;
            RemovedEntries = removedEntries;
        }

        public IList<T> NewEntries { get; }
        public IList<T> RefreshedEntries { get; }
        public IList<T> RemovedEntries { get; }
    }

    /// <summary>
    /// One label category; its index comes from the container node and its text from a wdNodeText
    /// attribute.
    /// </summary>
    public class LabelCategory : DataObject
    {
        public LabelCategory( int labelIndex )
        {
            // The index is fixed at construction and never changed by a later read.
            LabelIndex = labelIndex;
        }

        public int LabelIndex { get; private set; }
        public string Text { get; private set; }
        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit( this, state );
        }
        protected override bool ReadExpressAttribute( ExpressNode node )
        {
            if( node.Id == EExpress.wdNodeText )
            {
                Text = node.GetValue<string>();
            }
            else
            {
                return base.ReadExpressAttribute( node );
            }
            return true;
        }
    }

    /// <summary>
    /// Keeps the label categories from the most recent read, in the order their nodes were read.
    /// </summary>
    public class LabelCategoryHolder : DataObject, IEntryHolder<LabelCategory>
    {
        public IEnumerable<LabelCategory> LabelCategories
        {
            get { return _labels; }
        }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit( this, state );
        }

        /// <summary>
        /// Clearing before the base read makes each read replace all categories instead of merging
        /// with the previous set.
        /// </summary>
        protected override void ReadExpressOverride( ExpressNode node, IRefreshableCollector collector )
        {
            Clear();
            base.ReadExpressOverride( node, collector );
        }

        /// <summary>
        /// Every ecLblCatName child becomes a new LabelCategory; other containers go to the base
        /// reader.
        /// </summary>
        protected override bool ReadExpressContainer( ExpressNode node, IRefreshableCollector collector )
        {
            if( node.Id == EExpress.ecLblCatName )
            {
                ReadCategoryLabel( node, collector );
            }
            else
            {
                return base.ReadExpressContainer( node, collector );
            }
            return true;
        }

        void ReadCategoryLabel( ExpressNode node, IRefreshableCollector collector )
        {
            // A fresh object is created for every node, and duplicates by index are not detected,
            // so the list holds exactly what the last read delivered.
            var label = new LabelCategory( node.Index );
            label.ReadExpress( node, collector );
            _labels.Add( label );
        }

        #region IEntryHolder<T> Members

        public int EntryCount { get { return _labels.Count; } }
        public LabelCategory this[ulong rsn] { get { throw new NotImplementedException(); } }
        public void Clear()
        {
            _labels.Clear();
        }
        public void RemoveLocal( IEnumerable<ulong> rsns )
        {
            throw new NotImplementedException();
        }
        #endregion IEntryHolder<T> Members

        #region IEnumerable<T> Members

        public IEnumerator<LabelCategory> GetEnumerator()
        {
            return _labels.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
        /// <summary>
        /// Lookup by rsn is not supported for this holder, so callers reach entries through
        /// enumeration or LabelCategories.
        /// </summary>
        readonly List<LabelCategory> _labels = new List<LabelCategory>();
    }

    /// <summary>
    /// This class carries the information about runtime variables locations
    /// in the registers. Objects of this type are connected to events.
    /// </summary>
    public class LayerInfoPoolHandle : DataObject
    {
        /// <summary>
        /// Rejects a null owner, so every handle can reach its holder.
        /// </summary>
        public LayerInfoPoolHandle(LayerInfoPoolHandleHolder owner)
        {
            Contract.ArgumentNotNull(owner, "owner");
            Owner = owner;
        }

        public LayerInfoPoolHandleHolder Owner { get; }

        /// <summary>
        /// TargetRsn and SourceRsn come from the wdLayTarRegPQN and wdLayOrgRegPQN attributes.
        /// ReportingEntry reads the same two ids into Target and Source.
        /// </summary>
        public ulong TargetRsn
        {
            get { return _targetRsn; }
            private set { SetProperty( ref _targetRsn, value ); }
        }
        public ulong SourceRsn
        {
            get { return _sourceRsn; }
            private set { SetProperty( ref _sourceRsn, value ); }
        }
        public string SignalPoolName {
            get { return _signalPoolName; }
            private set { SetProperty( ref _signalPoolName, value ); }
        }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit( this, state );
        }

        /// <summary>
        /// Returns true for the three attributes it stores and lets the base class decide about all
        /// others.
        /// </summary>
        protected override bool ReadExpressAttribute( ExpressNode node )
        {
            switch( node.Id )
            {
                case EExpress.wdLayTarRegPQN:
                    TargetRsn = node.GetValue<ulong>();
                    break;
                case EExpress.wdLayOrgRegPQN:
                    SourceRsn = node.GetValue<ulong>();
                    break;
                case EExpress.wdSignalPoolName:
                    SignalPoolName = node.GetValue<string>();
                    break;
                default:
                    return base.ReadExpressAttribute( node );
            }
            return true;
        }

        string _signalPoolName;
        ulong _sourceRsn;
        ulong _targetRsn;
    }

    public class LayerInfoPoolHandleHolder : EntryHolder<LayerInfoPoolHandle>
    {
        /// <summary>
        /// The reference hash size is set in order to avoid multiple re hash operations,
        /// required whenever MonitoringDisplay hierarchy changes.
        /// </summary>
        readonly IDictionary<ulong, LayerInfoPoolHandle> _pools = new ReferenceHash<ulong, LayerInfoPoolHandle>(64);

        /// <summary>
        /// Works like GadgetHolder.ReadGadget. An unknown rsn yields null, and a new handle is
        /// stored before reading. A known rsn re-reads the existing instance. Unlike gadgets, no
        /// new or refreshed lists are kept and no event is raised.
        /// </summary>
        public LayerInfoPoolHandle ReadPool( ExpressNode node, IRefreshableCollector collector )
        {
            // Only wdLayPool nodes are accepted here.
            Contract.Argument( node.Id == EExpress.wdLayPool, "Id" );
            var rsn = node.Rsn;
            var pool = _pools[ rsn ];
            if( pool == null )
            {
                // Read event handle data
                pool = new LayerInfoPoolHandle(this);
                _pools[ rsn ] = pool;
            }
            pool.ReadExpress( node, collector );
            return pool;
        }
        #region IEntryHolder<LayerInfoPoolHandle> Members

        public override int EntryCount { get { return _pools.Count; } }
        public override LayerInfoPoolHandle this[ulong rsn] { get { return _pools[ rsn ]; } }
        /// <summary>
        /// Drops all handles, so the next ReadPool for any rsn creates a new instance.
        /// </summary>
        public override void Clear()
        {
            _pools.Clear();
        }
        public override void RemoveLocal( IEnumerable<ulong> rsns )
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable<LayerInfoPoolHandle> Members

        /// <summary>
        /// Enumerates the live dictionary values, so the holder must not change while the
        /// enumeration runs.
        /// </summary>
        public override IEnumerator<LayerInfoPoolHandle> GetEnumerator()
        {
            return _pools.Values.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// This class contains the data about the mechanism which allows the server
    /// to notify the ppm objects that a monitoring display has been changed or deleted.
    /// </summary>
    public sealed class Notification : DataObject
    {
        /// <summary>
        /// Exposes the collected list directly, in the order the attributes were read.
        /// </summary>
        public IEnumerable<ulong> ObjectRsns
        {
            get { return _objectRsns; }
        }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit( this, state );
        }

        /// <summary>
        /// Each wdNotificatRSN attribute appends one rsn. Nothing shown clears the list, so rsns
        /// from repeated reads accumulate, duplicates included.
        /// </summary>
        protected override bool ReadExpressAttribute( ExpressNode node )
        {
            if( node.Id == EExpress.wdNotificatRSN )
            {
                _objectRsns.Add( node.GetValue<ulong>() );
            }
            else
            {
                return base.ReadExpressAttribute( node );
            }
            return true;
        }

        List<ulong> _objectRsns = new List<ulong>();
    }

    public sealed class NotificationHolder
    {
        /// <summary>
        /// A single notification instance is created with the holder and shared by everyone who
        /// reads Delete.
        /// </summary>
        public readonly Notification Delete = new Notification();
    }

    /// <summary>
    /// Adds the EntriesUpdate event to an entry holder. Derived holders decide when to raise it, by
    /// calling OnEntriesUpdate from their EndUpdate.
    /// </summary>
    public abstract class ObservableEntryHolder<TEntry> : EntryHolder<TEntry>, IEntriesUpdate<TEntry> where TEntry : DataObject
    {
        public readonly WeakEvent< EntriesUpdateEventArgs<TEntry> > EntriesUpdateWeakEvent = new WeakEvent<EntriesUpdateEventArgs<TEntry>>();

        #region IEntriesUpdate<TEntry> Members

        /// <summary>
        /// Subscriptions are not stored in a normal delegate field. They are passed to
        /// EntriesUpdateWeakEvent, which is also exposed publicly.
        /// </summary>
        public event EventHandler<EntriesUpdateEventArgs<TEntry>> EntriesUpdate
        {
            add { EntriesUpdateWeakEvent.Add( value ); }
            remove { EntriesUpdateWeakEvent.Remove( value ); }
        }
        public abstract void EndUpdate();
        #endregion IEntriesUpdate<TEntry> Members

        /// <summary>
        /// The default does nothing. Holders such as GadgetHolder start a batch implicitly on the
        /// first read after EndUpdate.
        /// </summary>
        public virtual void BeginUpdate() {}

        /// <summary>
        /// Raises through the weak event with this holder as the sender. Overrides should call it
        /// to keep subscribers notified.
        /// </summary>
        protected virtual void OnEntriesUpdate( EntriesUpdateEventArgs<TEntry> args )
        {
            EntriesUpdateWeakEvent.Raise( this, args );
        }
    }

    /// <summary>
    /// Collects live gadget values from several receivers and lets readers take a consistent
    /// snapshot.
    /// </summary>
    public sealed class PpmDataDispatcher
    {
        /// <summary>
        /// Stores last caught gadget values.
        /// </summary>
        private readonly Dictionary<ulong, PpmValue> _ppmValues = new Dictionary<ulong, PpmValue>();
        /// <summary>
        /// Guards _ppmValues. Both the writer and the snapshot method lock on it.
        /// </summary>
        private readonly object _sync = new object();

        // _watch is used by timeline visualization
        private Stopwatch _watch;

        public PpmDataDispatcher()
        {
            // Start gathering data
            _watch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Time since construction. The same clock stamps every stored value, so timestamps from
        /// different gadgets can be compared directly.
        /// </summary>
        public TimeSpan Elapsed { get { return _watch.Elapsed; } }

        /// <summary>
        /// Overwrites the gadget's previous value, so only the latest reading per rsn is kept. A
        /// null node, or a node that is neither Int nor Double, changes nothing. The kind of a
        /// gadget's stored value can switch between Scaled and Db from one call to the next.
        /// </summary>
        public void ReadExpress( ExpressNode valueNode, ulong gadgetRsn )
        {
            if (valueNode != null)
            {
                // Each EndIcp receives express data independently,
                // we can't guaranty that the data updates occur
                // sequentially on one thread.
                lock( _sync )
                {
                    if( valueNode.Type == EExpress.Int )
                    {
                        var scaledValue = valueNode.GetValue<int>();
                        _ppmValues[ gadgetRsn ] = PpmValue.CreateScaled( scaledValue, _watch.Elapsed );
                    }
                    else if( valueNode.Type == EExpress.Double )
                    {
                        var dbValue = valueNode.GetValue<double>();
                        _ppmValues[ gadgetRsn ] = PpmValue.CreateDb( dbValue, _watch.Elapsed );
                    }
                }
            }
        }

        public Dictionary<ulong, PpmValue> GetAllPpmValues()
        {
            lock (_sync)
            {
                // Copies the dictionary under the lock, so callers can iterate without holding it.
                // PpmValue has only readonly fields, so sharing the instances with the copy is
                // harmless.
                return new Dictionary<ulong, PpmValue>( _ppmValues );
            }
        }
    }

    /// <summary>
    /// Immutable value snapshot. Kind tells which of the two numeric fields is meaningful, and the
    /// other one is 0.
    /// </summary>
    public sealed class PpmValue
    {
        public readonly double DbValue;
        public readonly int ScaledValue;
        public readonly PpmValueKind Kind;
        public readonly TimeSpan Timestamp;

        public static PpmValue CreateScaled(int scaledValue, TimeSpan time)
        {
            return new PpmValue(scaledValue, 0, PpmValueKind.Scaled, time);
        }

        public static PpmValue CreateDb(double dbValue, TimeSpan time)
        {
            return new PpmValue(0, dbValue, PpmValueKind.Db, time);
        }

        /// <summary>
        /// Scaled values are stored in 1/32 steps. For example, 96 gives 3.0 and -16 gives -0.5.
        /// </summary>
        public static double ConvertScaledPpmValueToDb(int scaledValue)
        {
            return scaledValue / 32.0;
        }

        #region private

        private PpmValue( int scaledValue, double dbValue, PpmValueKind kind, TimeSpan time )
        {
            ScaledValue = scaledValue;
            DbValue = dbValue;
            Kind = kind;
            Timestamp = time;
        }
        #endregion

        /// <summary>
        /// Valid only for Scaled values and throws InvalidOperationException for Db values. Callers
        /// must check Kind and read DbValue directly for the Db case.
        /// </summary>
        public double ConvertValueToDb()
        {
            if (Kind != PpmValueKind.Scaled)
            {
                throw new InvalidOperationException();
            }
            return ConvertScaledPpmValueToDb( ScaledValue );
        }
    }

    public class RawResource : DataObject, IEquatable<RawResource>
    {
        public int Identifier { get; private set; }
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">
        /// The System.Object to compare with the current System.Object.
        /// </param>
        /// <returns>
        /// true if the specified System.Object is equal to the current System.Object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Requires exactly the same runtime type, so an instance of a subclass never equals a
            // RawResource even with matching fields.
            return obj != null && obj.GetType() == GetType() && (Equals((RawResource)obj));
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal objects always produce equal hash
            // codes.
            return (Identifier ^ Timestamp.Ticks.GetHashCode());
        }
        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit( this, state );
        }

        protected override bool ReadExpressAttribute( ExpressNode node )
        {
            switch( node.Id )
            {
                case EExpress.wdTime:
                    // The ulong attribute is cast to long and read as a file time, which
                    // FromFileTime converts to local time.
                    Timestamp = DateTime.FromFileTime( (long)node.GetValue<ulong>() );
                    break;
                case EExpress.wdLocalRSN:
                    // Int attributes are read directly. Any other type is read as uint and cast to
                    // int, which in an unchecked context wraps large values; for example,
                    // 4294967295 becomes -1.
                    Identifier = node.Type == EExpress.Int ? node.GetValue<int>() : (int)node.GetValue<uint>();
                    break;
                default:
                    return base.ReadExpressAttribute( node );
            }
            return true;
        }

        /// <summary>
        /// Equal when both the identifier and the timestamp match, regardless of other DataObject
        /// state.
        /// </summary>
        public bool Equals(RawResource other)
        {
            return (other.Identifier == Identifier && other.Timestamp == Timestamp);
        }
    }

    public sealed class RecordingHolder : DataObject
    {
        public ulong EventRsn { get; private set; }
        public ulong RecordingBinRsn { get; private set; }
        public string State { get; private set; }
        public string Mode { get; private set; }
        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit( this, state );
        }

        protected override void ReadExpressOverride( ExpressNode node, IRefreshableCollector collector )
        {
            // The container's own rsn is taken first, before any attribute is read, so the wdRSN
            // case below only has to check for 0.
            EventRsn = node.Rsn;
            base.ReadExpressOverride( node, collector );
        }

        protected override bool ReadExpressAttribute( ExpressNode node )
        {
            switch( node.Id )
            {
                case EExpress.wdMeasRecordingbinRSN:
                    RecordingBinRsn = node.GetValue<ulong>();
                    break;
                // A non-zero node rsn always wins. If node.Rsn is 0 and the attribute says 42,
                // EventRsn becomes 42, and later wdRSN attributes are ignored once it is non-zero.
                case EExpress.wdRSN:
                    // If we don't have the event rsn yet, get it from here.
                    if (EventRsn == 0)
                    {
                        EventRsn = node.GetValue<ulong>();
                    }
                    break;
                case EExpress.wdRecState:
                    State = node.GetValue<string>();
                    break;
                case EExpress.wdMeasMode:
                    Mode = node.GetValue<string>();
                    break;
                default:
                    return base.ReadExpressAttribute( node );
            }
            return true;
        }
    }

    public sealed class ReportingEntry : DataObject, ICloneable
    {
        /// <summary>
        /// Client-side constructions count as New. Only ReadExpressOverride switches an entry to
        /// Existing.
        /// </summary>
        public ReportingEntry()
        {
            // Default, assuming this is a new object.
            CreationDisposition = CreationDisposition.New;
        }

        /// <summary>
        /// An entry without an end time counts as still running. This includes a wdEnd file time of
        /// 0, which is stored as null.
        /// </summary>
        public bool IsInfinite
        {
            get { return !End.HasValue; }
        }

        public bool IsInProcess
        {
            get { return Processing.HasValue; }
        }

        public bool IsAcknowledged
        {
            get { return Acknowledged.HasValue; }
        }

        public CreationDisposition CreationDisposition { get; set; }

        public DateTime Begin { get; private set; }

        public DateTime? End { get; private set; }

        public ulong Trigger { get; private set; }

        public DateTime? Acknowledged { get; private set; }

        public DateTime? Processing { get; private set; }

        public DateTime? Processed { get; private set; }

        public string AcknowledgedBy { get; private set; }

        public string ProcessedBy { get; private set; }

        public string Name { get; private set; }

        public string Origin { get; private set; }

        public string LogSignaled { get; private set; }

        public string LogInstructions { get; private set; }

        public ulong Target { get; private set; }

        public ulong Source { get; private set; }

        public string TargetLabel { get; private set; }

        public string SourceLabel { get; private set; }

        public int Type { get; private set; }

        public string TypeString { get; private set; }

        public string Comment { get; set; }
        public override string ToString()
        {
            return $"Report: (Name={Name}, Begin={Begin}, End={End}, Trigger={Trigger:X8}, Acknowledged={Acknowledged}, Processing={Processing}, TargetLabel={TargetLabel}, SourceLabel={SourceLabel})";
        }

        public override TResult Accept<TState, TResult>(IDataObjectVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit( this, state );
        }

        protected override void ReadExpressOverride( ExpressNode node, IRefreshableCollector collector )
        {
            // The disposition is set after the base read, so it is Existing even if reading the
            // attributes throws nothing but changes no properties.
            base.ReadExpressOverride( node, collector );
            // When read from server, set to 'Existing'.
            CreationDisposition = CreationDisposition.Existing;
        }

        protected override bool ReadExpressAttribute( ExpressNode node )
        {
            switch( node.Id )
            {
                case EExpress.wdBegin:
                    // Begin has no null case, so a file time of 0 still becomes a concrete
                    // DateTime, unlike the optional times below.
                    Begin = DateTime.FromFileTime( node.GetValue<long>() );
                    break;
                case EExpress.wdEnd:
                    {
                        var fileTime = node.GetValue<long>();
                        // A file time of 0 means "not set". The same rule applies to Acknowledged,
                        // Processing and Processed, which drive IsAcknowledged and IsInProcess.
                        End = fileTime == 0 ? null : DateTime.FromFileTime( fileTime );
                        break;
                    }
                case EExpress.wdObjGuid:
                    // The trigger comes from the object guid attribute, and ToString prints it as
                    // at least eight hex digits.
                    Trigger = node.GetValue<ulong>();
                    break;
                case EExpress.wdAcknowledged:
                    {
                        var fileTime = node.GetValue<long>();
                        Acknowledged = fileTime == 0 ? null : DateTime.FromFileTime( fileTime );
                        break;
                    }
                case EExpress.wdInProcess:
                    {
                        var fileTime = node.GetValue<long>();
                        Processing = fileTime == 0 ? null : DateTime.FromFileTime( fileTime );
                        break;
                    }
                case EExpress.wdProcessed:
                    {
                        var fileTime = node.GetValue<long>();
                        Processed = fileTime == 0 ? null : DateTime.FromFileTime( fileTime );
                        break;
                    }
                case EExpress.wdAcknowledgedBy:
                    AcknowledgedBy = node.GetValue<string>();
                    break;
                case EExpress.wdProcessedBy:
                    ProcessedBy = node.GetValue<string>();
                    break;
                case EExpress.wdName:
                    Name = node.GetValue<string>();
                    break;
                case EExpress.wdRepOrigin:
                    Origin = node.GetValue<string>();
                    break;
                case EExpress.wdFlashMessage:
                    LogSignaled = node.GetValue<string>();
                    break;
                case EExpress.wdInstructions:
                    LogInstructions = node.GetValue<string>();
                    break;
                case EExpress.wdLayTarRegPQN:
                    Target = node.GetValue<ulong>();
                    break;
                case EExpress.wdLayTarRegLabel:
                    TargetLabel = node.GetValue<string>();
                    break;
                case EExpress.wdLayOrgRegPQN:
                    Source = node.GetValue<ulong>();
                    break;
                case EExpress.wdLayOrgRegLabel:
                    SourceLabel = node.GetValue<string>();
                    break;
                case EExpress.wdType:
                    Type = node.GetValue<int>();
                    break;
                case EExpress.wdTypeString:
                    TypeString = node.GetValue<string>();
                    break;
                case EExpress.wdRepComment:
                    // Comment is also publicly settable, so a server read overwrites any local
                    // edit.
                    Comment = node.GetValue<string>();
                    break;
                default:
                    return base.ReadExpressAttribute( node );
            }
            return true;
        }

        #region ICloneable Members

        /// <summary>
        /// Shallow member copy. The properties here hold strings, numbers and DateTime values, so
        /// the clone's properties can be changed without affecting the original, while state in the
        /// DataObject base is copied the same shallow way.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion ICloneable Members
    }
}
