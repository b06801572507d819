/*
 * Bundles a label object's name, its string value and its ObjectType into one mutable record, with
 * no validation.
 */
namespace PrintingLabels
{
    internal class PrintingObject
    {
        private string name;
        private string value;
        private ObjectType objectType;


        public ObjectType ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }


        public string Name
        {
            get { return name; }
            set { name = value; }
        }


        /// <summary>
        /// Leaves Name and Value null and ObjectType at Unknown, the enum's first and so default
        /// member.
        /// </summary>
        public PrintingObject()
        {
        }

        /// <summary>
        /// Stores the arguments as given, so null or blank names are accepted.
        /// </summary>
        public PrintingObject(string name, string value, ObjectType objectType)
        {
            this.Name = name;
            this.Value = value;
            this.ObjectType = objectType;
        }
    }
}
