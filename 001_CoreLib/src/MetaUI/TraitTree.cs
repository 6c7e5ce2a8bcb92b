/*
 * Holds a trait tree with reference and script lists, serializes it to JSON, and grafts another
 * tree's root children under a chosen parent.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace MetaUI
{
	public class TraitTree
	{
		[XmlIgnore]
		public MetaSettings Settings;

		[XmlElement("References")]
		public List<string> References = new List<string>();

		public List<string> Javascripts = new List<string>();

		public Trait Root { get; set; }

		[XmlIgnore]
		public string Name { get; set; }

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// A null newParent means this tree's Root. The other tree's Root must be non-null, and
		/// nothing is added if it has no children.
		/// </summary>
		public void MergeTraits(TraitTree other, Trait newParent, bool includeNewRoot)
		{
			if (newParent == null)
			{
				newParent = Root;
			}
			if (other.Root.Children == null)
			{
				return;
			}
			foreach (Trait child in other.Root.Children)
			{
				newParent.AddChild(child);
			}
		}

		public string Serialize()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
