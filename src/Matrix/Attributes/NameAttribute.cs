using System;

namespace Matrix.Attributes
{
    /// <summary>
    /// Attribute for adding a name to a value of an enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class NameAttribute : Attribute
    {
        private readonly string name;
        /// <summary>
        /// The name is fixed at construction and read through Name.
        /// </summary>
        public NameAttribute(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }
}
