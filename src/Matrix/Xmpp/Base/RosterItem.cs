using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Matrix.Xml;

namespace Matrix.Xmpp.Base
{
    public abstract class RosterItem : Item
    {
        /// <summary>
        /// Adds the specified groupname to the list of groups.
        /// </summary>
        /// <param name="groupname">The groupname.</param>
        public void AddGroup(string groupname)
        {
            // A name already present is ignored, so each group is added at most once here.
            // Matching is exact, case-sensitive string equality.
            if (!HasGroup(groupname))
            {
                // The element uses the item's own namespace so GetGroupElements finds it again.
                var group = new XmppXElement(GetNamespaceName(), "group") { Value = groupname };
                Add(group);
            }
        }

        /// <summary>
        /// Returns true if the RosterItem is part of at least one group. 
        /// </summary>
        public bool HasGroups
        {
            get { return GetGroupElements().Any(); }
        }

        /// <summary>
        /// Checks if the roster item is part of the specified group.
        /// </summary>
        /// <param name="groupname">The name of the group.</param>
        /// <returns>True if the roster item is assigned to the spcified group.</returns>
        public bool HasGroup(string groupname)
        {
            return HasGroups && GetGroupElements().Any(e => e.Value == groupname);
        }

        /// <summary>
        /// Removes the RosterItem from the specified group.
        /// </summary>
        /// <param name="groupname">The name of the group, the RosterItem should be removed from.</param>
        public void RemoveGroup(string groupname)
        {
            // Removes only the first matching group element. An unknown group is a no-op.
            var group = GetGroupElements().FirstOrDefault(e => e.Value == groupname);
            if (group != null)
                group.Remove();
        }

        #region << Private Methods >>
        internal IEnumerable<XElement> GetGroupElements()
        {
            // The namespace-qualified name is in "{namespace}group" form.
            return Elements("{" + GetNamespaceName() + "}group");
        }
        #endregion

        /// <summary>
        /// Gets all groups which this RosterItem belongs to.
        /// </summary>
        public List<string> GetGroups()
        {
            return GetGroupElements().Select(e => e.Value).ToList();
        }
    }
}
