using System.Linq;
using System.Xml.Linq;

namespace Matrix.Xmpp.XData
{
	/// <summary>
	/// Shared field handling for any element that holds Field children. Every lookup below matches
	/// on Var.
	/// </summary>
	public abstract class FieldContainer : Matrix.Xml.XmppXElement
	{
        /// <summary>
        /// Adds a new Field to this container.
        /// </summary>
        /// <returns></returns>
		public Field AddField()
		{
			Field field = new Field();
			Add(field);
			return field;
		}

        /// <summary>
        /// Returns the instance that was passed in, so calls can be chained.
        /// </summary>
        public Field AddField(Field field)
        {
            Add(field);
            return field;
        }

        /// <summary>
        /// Determines whether this container contains a field defining the passed var.
        /// </summary>
        /// <param name="var">The name of the var.</param>
        /// <returns>True if container contains a matching field, false otherwise.</returns>
		public bool HasField(string var)
		{
			// Var is compared with string ==, which is ordinal and case-sensitive. A null argument
			// matches fields whose Var is null.
			return GetFields().Any(field => field.Var == var);
		}
		
        /// <summary>
        /// Returns the field with the specified fieldname.
        /// </summary>
        /// <param name="var">The name of the field.</param>
        /// <returns>Returns the matching field or null if no match is found.</returns>
		public Field GetField(string var)
		{
			// When several fields share a Var, only the first in document order is returned.
			return GetFields().FirstOrDefault(field => field.Var == var);
		}

        /// <summary>
        /// Removes a field.
        /// </summary>
        /// <param name="var">The name of the field.</param>
        public void RemoveField(string var)
		{
			// Removes every field with a matching Var, not just the first. LINQ to XML Remove
			// copies the sequence before detaching nodes. If nothing matches, this does nothing.
			GetFields().Where(field => field.Var == var).Remove();
		}
		
        /// <summary>
        /// Removes all fields contained in this container.
        /// </summary>
        public void RemoveAllFields()
		{
			// Only Field children are detached. Other children of the container stay in place.
			GetFields().Remove();
		}
		#region << Fields >>
        /// <summary>
        /// Gets a list of all fields.
        /// </summary>
        /// <returns></returns>
		public System.Collections.Generic.IEnumerable<Field> GetFields()
		{
			return Elements<Field>();
		}
		#endregion
	}
}
