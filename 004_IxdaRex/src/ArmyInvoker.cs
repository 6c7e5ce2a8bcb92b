using System;

namespace IxdaRex
{
    internal class MethodContext : Attribute { }

    internal class CommandEditor : Attribute
    {
        public CommandEditor(string link)
        {
            Link = link;
        }

        public string Link { get; private set; }
    }

    public abstract class ProjectLayout : ClientSet
    {
        protected System.Collections.Generic.List<MenuItemSet> locs =
            new System.Collections.Generic.List<MenuItemSet>();

        protected ProjectLayout() { }

        /// <summary>
        /// Hands out the same list object that subclasses fill through locs, not a copy.
        /// </summary>
        public System.Collections.Generic.IEnumerable<MenuItemSet> PublishGroup
        {
            get { return locs; }
        }
    }
}
