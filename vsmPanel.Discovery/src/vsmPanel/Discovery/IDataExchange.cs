using System.Collections.Generic;

namespace vsmPanel.Discovery
{
    /// <summary>
    /// What the program tells a discovery host about itself, and what it learns from it.
    /// </summary>
    public interface IDataExchange
    {
        string Moniker { get; }
        byte SoftwareId { get; }
        ushort SoftwareVersion { get; }
        string Location { get; }
        string Comment { get; }

        /// <summary>
        /// The program's own fields, sent after the standard ones; null for none.
        /// </summary>
        IEnumerable<CategorizedFieldInfos> EnquireFields();

        /// <summary>
        /// The types of the program's enum fields; null sends no type package.
        /// </summary>
        IEnumerable<FieldTypeInfo> EnquireTypes();

        /// <summary>
        /// Fields that a discovery client has set.
        /// </summary>
        void NotifyFields(IEnumerable<FieldInfo> fields);

        void ResetDevice();
    }
}
