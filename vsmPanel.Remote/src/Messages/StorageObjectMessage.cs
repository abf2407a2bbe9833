/*
 * Describes a storage object, under the StorageObject hint, as a StorageEntry element carrying
 * only its RSN and Name.
 */
using System.Xml;
using vsmPanel.Data;
using vsmPanel.Lib.Xml;

namespace vsmPanel.Remote.Messages
{
    /// <summary>
    /// Creates a <see cref="XmlMessage"/> describing a newly created or updated StorageObject
    /// </summary>
    public sealed class StorageObjectMessage : XmlMessage
    {
        private readonly StorageObject _storageObject;

        public StorageObjectMessage(StorageObject storageObj)
                : base(RemoteMessageHint.StorageObject)
        {
            _storageObject = storageObj;
        }

        /// <summary>
        /// The object is read only here, so changes made after construction still reach the output.
        /// </summary>
        protected override void RenderXml(XmlWriter writer)
        {
            StorageObjectToXml(_storageObject).WriteTo(writer);
        }

        /// <summary>
        /// Builds a small tree with XmlGenerator and returns the finished node for RenderXml to
        /// write.
        /// </summary>
        private static XmlNode StorageObjectToXml(StorageObject storageObject)
        {
            var e = new XmlGenerator("StorageEntry");
            e.NewElement("RSN", storageObject.Rsn.ToRsnString());
            e.NewElement("Name", storageObject.Name);
            return e.Finish();
        }
    }
}
