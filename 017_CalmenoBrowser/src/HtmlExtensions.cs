/*
 * Extension helpers for walking parsed HTML: a lowercase tag name for XML elements, and pre-order
 * enumeration of an HtmlNode subtree that a predicate can prune.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System;
using Calmeno.Utilities;

namespace Calmeno.Browser
{
	public static class HtmlExtensions
	{
		public static string Tag(this XElement elem)
		{
			return elem.Name.LocalName.ToLower();
		}
		
		/// <summary>
		/// Yields the node itself first, then each descendant depth-first; a null Children list
		/// ends that branch.
		/// </summary>
		public static IEnumerable<HtmlNode> GetChildrenRecursive(this HtmlNode node)
		{
			yield return node;
			if (node.Children != null)
				foreach (var c in node.Children.SelectMany(c => c.GetChildrenRecursive()))
					yield return c;
		}

        public static IEnumerable<HtmlNode> GetChildrenRecursive(this HtmlNode node, Predicate<HtmlNode> processChildren)
        {
            yield return node;

		    // The node is always yielded, but its children are visited only when the predicate
		    // returns true for it.
		    if (node.Children == null || !processChildren(node))
		        yield break;

            foreach (var c in node.Children.SelectMany(c => c.GetChildrenRecursive(processChildren)))
                yield return c;
        }		
	}
}
