using System.Collections;

namespace TelneMex.DesignTemplates
{
    /// <summary>
    /// A presentation design. It is written to the presentation file with its Id and Type, and the
    /// file is read back by Type (DesignTemplateManager.Create) and then FromObject.
    /// </summary>
    public class DesignTemplate
    {
        private const string _ID_PROPERTY_NAME = "Id";
        private const string _TYPE_PROPERTY_NAME = "Type";

        internal DesignTemplate(PatternType type)
        {
            Type = type;
            Id = type.ToString();
        }

        public string Id { get; private set; }

        public PatternType Type { get; private set; }

        public void ToObject(ref Hashtable value)
        {
            value.Add(_ID_PROPERTY_NAME, Id);
            value.Add(_TYPE_PROPERTY_NAME, Type.ToString());
        }

        public void FromObject(Hashtable value)
        {
            Id = value[_ID_PROPERTY_NAME].ToString();
        }
    }
}
