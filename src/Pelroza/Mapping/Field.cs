namespace Pelroza.Mapping
{
    /// <summary>
    /// Field Class , Metaphor of field in the configuration file
    /// </summary>
    public class Field
    {
        private string fieldName = "";
        /// <summary>
        /// Column Name
        /// </summary>
        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }

        private Generator idGenerator;
        /// <summary>
        /// Id Generator
        /// </summary>
        public Generator IdGenerator
        {
            get { return idGenerator; }
            set { idGenerator = value; }
        }

        /// <summary>
        /// Kept as text rather than a number. An empty string means no length was given.
        /// </summary>
        private string length = "";
        /// <summary>
        /// Column Length
        /// </summary>
        public string Length
        {
            get { return length; }
            set { length = value; }
        }

        private string type = "";
        /// <summary>
        /// Column type ,reserved,not used so far...
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        private string propertyName = "";
        /// <summary>
        /// Property name
        /// </summary>
        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }
        /// <summary>
        /// Only these two names are set here. Length and Type stay empty strings, and IdGenerator
        /// stays null until assigned.
        /// </summary>
        internal Field(string propertyName, string fieldName)
        {
            this.propertyName = propertyName;
            this.fieldName = fieldName;
        }
    }
}
