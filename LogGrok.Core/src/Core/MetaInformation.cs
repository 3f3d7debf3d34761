using Nemerle.Core;

namespace LogGrok.Core
{
    /// <summary>
    /// What a log format holds: its name and its fields, in column order.
    /// </summary>
    public class MetaInformation
    {
        public MetaInformation(string name, list<FieldDescriptor> fields)
        {
            Name = name;
            Fields = fields;
        }

        public string Name { get; private set; }

        public list<FieldDescriptor> Fields { get; private set; }
    }

    /// <summary>
    /// A field's name in the lines, its column header, and whether its values are indexed for filtering.
    /// </summary>
    public class FieldDescriptor
    {
        public FieldDescriptor(string fieldName, string fieldHeader, bool isIndexed)
        {
            FieldName = fieldName;
            FieldHeader = fieldHeader;
            IsIndexed = isIndexed;
        }

        public string FieldName { get; private set; }

        public string FieldHeader { get; private set; }

        public bool IsIndexed { get; private set; }
    }
}
