using System.Collections.Generic;

namespace vsmPanel.Discovery
{
    /// <summary>
    /// Fields sent under one category. The category is called out by its name, or by its id when
    /// the name is null.
    /// </summary>
    public class CategorizedFieldInfos
    {
        public CategorizedFieldInfos(byte categoryId, string categoryName, IEnumerable<FieldInfo> fields)
        {
            CategoryId = categoryId;
            CategoryName = categoryName;
            Fields = fields;
        }

        public byte CategoryId { get; private set; }
        public string CategoryName { get; private set; }
        public IEnumerable<FieldInfo> Fields { get; private set; }
    }
}
