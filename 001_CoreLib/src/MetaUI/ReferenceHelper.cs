/*
 * Reads a TraitTree from JSON text or a UTF-8 stream, and walks a tree's traits depth-first.
 */
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace MetaUI
{
	public static class ReferenceHelper
	{
		public static TraitTree LoadTree(Stream stream)
		{
			StreamReader streamReader = new StreamReader(stream, Encoding.UTF8);
			try
			{
				return LoadTree(streamReader.ReadToEnd());
			}
			finally
			{
				if (streamReader != null)
				{
					// Disposing the reader also closes the caller's stream.
					streamReader.Dispose();
				}
			}
		}

		public static TraitTree LoadTree(string content)
		{
			return JsonConvert.DeserializeObject<TraitTree>(content);
		}

		public static void MergeReferences(TraitTree tree)
		{
			MergeBranch(tree, tree.Root);
		}

		private static void MergeBranch(TraitTree tree, Trait meta)
		{
			// Stops at a null node or childless node.
			if (meta?.Children == null)
			{
				return;
			}
			foreach (Trait child in meta.Children)
			{
				MergeBranch(tree, child);
			}
		}
	}
}
