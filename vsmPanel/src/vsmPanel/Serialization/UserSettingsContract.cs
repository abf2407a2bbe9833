/*
 * Carries user display settings between a Presentation.UserSettings object and a JSON file. New
 * copies each setting from a live settings object into the contract and turns the panel color into
 * text, and Serialize writes the contract as indented JSON through Json.NET. Deserialize reads a
 * file back, and ApplyTo copies onto a settings object only the values that are present, so a file
 * naming just a few settings overrides just those. The path-based Serialize and Deserialize catch
 * every exception: an unreadable or malformed file yields an empty contract, and a failed write is
 * ignored.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

using Lanrotor.Common.Validation;

using Newtonsoft.Json;

using vsmPanel.Lib.Drawing;

namespace vsmPanel.Serialization
{
    /// <summary>
    /// Serializable UserSettings settings contract.
    /// </summary>
    [DataContract(Name = "UserSettingsContract", Namespace = "vsmPanel.Serialization")]
    public sealed class UserSettingsContract
    {
        #region Fields

        /// <summary>
        /// The export and import defaults are different names, so writing with the export default
        /// never overwrites the file read under the import default.
        /// </summary>
        public const string DefaultExportFilename = "vsmPanel.Settings.Overrides.IGNORE.json";
        public const string DefaultImportFilename = "vsmPanel.Settings.Overrides.json";

        #endregion

        #region Properties

        /// <summary>
        /// Every property is nullable; null means the setting is absent, and ApplyTo then leaves
        /// the target's current value alone.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public string Host { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string Host2 { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string Host3 { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string Host4 { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string Host5 { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string Host6 { get; set; }

        /// <summary>
        /// Nullable so that an absent number can be told apart from an explicit 0.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public Int32? MainPanelNumber { get; set; }

        /// <summary>
        /// For these flags an explicit false is a real override, while null is no override.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public Boolean? IsFullScreen { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public Boolean? IsFrameless { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public Boolean? IsFitToPanelEnabled { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public Boolean? IsFitToWindowEnabled { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public Boolean? IsScreenRotated { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public Boolean? IsPanelIdReadOnly { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public Boolean? IsBackgroundImageEnabled { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public Boolean? IsAbstractBackgroundEnabled { get; set; }

        /// <summary>
        /// Fullscreen Toolbar
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public Boolean? IsFullscreenToolbarEnabled { get; set; }
        /// <summary>
        /// Mouse Pointer
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public Boolean? IsFullscreenMouseCursorVisible { get; set; }

        /// <summary>
        /// Panel color as ARGB text.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public String PanelColor { get; set; }

        #endregion

        #region Instance

        /// <summary>
        /// The null check runs before any assignment, so a null target changes nothing; the method
        /// returns this so calls can be chained.
        /// </summary>
        public UserSettingsContract ApplyTo(Presentation.UserSettings settings)
        {
            if (settings == null) { throw new ArgumentNullException(nameof(settings)); }

            WhenAny(Host, value => { settings.Host = value; });
            WhenAny(Host2, value => { settings.Host2 = value; });
            WhenAny(Host3, value => { settings.Host3 = value; });
            WhenAny(Host4, value => { settings.Host4 = value; });
            WhenAny(Host5, value => { settings.Host5 = value; });
            WhenAny(Host6, value => { settings.Host6 = value; });

            WhenAny(MainPanelNumber, value => { settings.MainPanelNumber = value; });

            WhenAny(IsFullScreen, value => { settings.IsFullScreen = value; });
            WhenAny(IsFrameless, value => { settings.IsFrameless = value; });
            WhenAny(IsFitToPanelEnabled, value => { settings.IsFitToPanelEnabled = value; });
            WhenAny(IsFitToWindowEnabled, value => { settings.IsFitToWindowEnabled = value; });
            WhenAny(IsScreenRotated, value => { settings.IsScreenRotated = value; });
            WhenAny(IsPanelIdReadOnly, value => { settings.IsPanelIdReadOnly = value; });

            WhenAny(IsBackgroundImageEnabled, value => { settings.IsBackgroundImageEnabled = value; });
            WhenAny(IsAbstractBackgroundEnabled, value => { settings.IsAbstractBackgroundEnabled = value; });

            // The contract spells these Fullscreen and the settings spell them FullScreen; the
            // JSON keys follow the contract's spelling.
            WhenAny(IsFullscreenToolbarEnabled, value => { settings.IsFullScreenToolbarEnabled = value; });
            WhenAny(IsFullscreenMouseCursorVisible, value => { settings.IsFullScreenMouseCursorVisible = value; });

            // Runs last, so if parsing the color text throws, every earlier setting has already
            // been applied; the text is expected in the form New writes with ToString(true).
            WhenAny(PanelColor, value => { settings.PanelColor = ColorArgb.Parse(value); });

            return this;
        }

        #endregion

        #region Static

        /// <summary>
        /// Copies values unchanged, so a setting that is null on the source stays null here and is
        /// later skipped by ApplyTo.
        /// </summary>
        public static UserSettingsContract New(Presentation.UserSettings settings)
        {
            Contract.ArgumentNotNull(settings, nameof(settings));
            return new UserSettingsContract
            {
                Host = settings.Host,
                Host2 = settings.Host2,
                Host3 = settings.Host3,
                Host4 = settings.Host4,
                Host5 = settings.Host5,
                Host6 = settings.Host6,

                IsAbstractBackgroundEnabled = settings.IsAbstractBackgroundEnabled,
                IsBackgroundImageEnabled = settings.IsBackgroundImageEnabled,
                IsFitToPanelEnabled = settings.IsFitToPanelEnabled,
                IsFitToWindowEnabled = settings.IsFitToWindowEnabled,
                IsFrameless = settings.IsFrameless,
                IsFullScreen = settings.IsFullScreen,

                IsFullscreenMouseCursorVisible = settings.IsFullScreenMouseCursorVisible,
                IsFullscreenToolbarEnabled = settings.IsFullScreenToolbarEnabled,
                IsPanelIdReadOnly = settings.IsPanelIdReadOnly,
                IsScreenRotated = settings.IsScreenRotated,

                MainPanelNumber = settings.MainPanelNumber,
                PanelColor = settings.PanelColor.ToString(true),
            };
        }

        /// <summary>
        /// The argument check sits outside the try, so a null path is not turned into an empty
        /// contract.
        /// </summary>
        public static UserSettingsContract Deserialize(string path)
        {
            Contract.ArgumentNotNull(path, nameof(path));
            // A missing file, an I/O error or invalid JSON all land in the catch and give an empty
            // contract whose ApplyTo changes nothing.
            try
            {
                using (var reader = File.OpenText(path))
                {
                    return Deserialize(reader);
                }
            }
            catch { return new UserSettingsContract(); }
        }

        /// <summary>
        /// Unlike the path overload, this one has no catch, so read and parse errors reach the
        /// caller.
        /// </summary>
        public static UserSettingsContract Deserialize(TextReader reader)
        {
            // A JSON document that is just null deserializes to null, which is replaced with an
            // empty contract, so callers never get null.
            return new JsonSerializer().Deserialize(reader, typeof(UserSettingsContract)) as UserSettingsContract ?? new UserSettingsContract();
        }

        /// <summary>
        /// File.Create truncates an existing file; if serialization then fails, the catch leaves
        /// that file partly written or empty.
        /// </summary>
        public void Serialize(string path)
        {
            Contract.ArgumentNotNull(path, nameof(path));
            try
            {
                // Disposing the writer before the file flushes buffered text into the stream
                // before it closes.
                using (var file = File.Create(path))
                using (var writer = new StreamWriter(file))
                {
                    Serialize(writer);
                }
            }
            catch { }
        }

        public void Serialize(TextWriter writer)
        {
            Contract.ArgumentNotNull(writer, nameof(writer));
            JsonSerializer
                .Create(new JsonSerializerSettings { Formatting = Formatting.Indented })
                .Serialize(writer, this);
        }

        #endregion

        #region Private

        /// <summary>
        /// Two overloads, one constrained to struct for the nullable properties and one to class
        /// for the strings, let each call in ApplyTo resolve by property type and run the callback
        /// only when a value exists.
        /// </summary>
        private void WhenAny<T>(T? source, Action<T> callback)
            where T : struct
        {
            if (source.HasValue)
                callback(source.Value);
        }

        private void WhenAny<T>(T source, Action<T> callback)
            where T : class
        {
            if (source != null)
                callback(source);
        }

        #endregion
    }
}
