/*
 * Holds the hits and status effects of one action and round-trips them through XML. The public
 * constructor copies them from a ResolutionDefn. ToXml writes an "info" node holding the hits node
 * and a "sefs" wrapper, and FromXml reads that shape back through the private constructor.
 */
using System.Collections.Generic;

namespace Battle
{
	/// <summary>
	/// Defines things like hits done and sef applied for an action.
	/// </summary>
	public class ActionInfo
	{
		public const string NodeName = "info";

		public readonly TargetedHitsDefn Hits;
		public readonly IEnumerable<TargetedStatusEffectDefn> StatusEffects;

		public ActionInfo(ResolutionDefn defn)
		{
			// A null definition leaves both fields null, so ToXml then emits an empty info node.
			if (defn == null) return;

			Hits = defn.Hits;
			StatusEffects = defn.StatusEffects;
		}

		private ActionInfo(TargetedHitsDefn hits, IEnumerable<TargetedStatusEffectDefn> sefs)
		{
			Hits = hits;
			StatusEffects = sefs;
		}

		public XMLNode ToXml()
		{
			var node = new XMLNode(NodeName);

			if (Hits != null) node.AddNode(Hits.ToXml());
			if (StatusEffects != null)
			{
				var sefsNode = new XMLNode("sefs");
				foreach (var sef in StatusEffects)
				{
					var sefNode = sef.ToXml();
					if (sefNode != null) sefsNode.AddNode(sefNode);
				}

				node.AddNode(sefsNode);
			}

			return node;
		}

		public static ActionInfo FromXml(XMLNode node)
		{
			if (node == null || node.ElementName != NodeName) return null;

			var hits = TargetedHitsDefn.FromXml(node.GetFirstNodeOfType("thds"));
			var sefsNode = node.GetFirstNodeOfType("sefs");
			var sefs = new List<TargetedStatusEffectDefn>();
			if (sefsNode != null)
			{
				var sefNodes = sefsNode.GetNodesOfType("tsef");
				// The list is never null, so writing a read-back action always adds a "sefs" node,
				// even when it has no entries.
				foreach (var sefNode in sefNodes) sefs.Add(TargetedStatusEffectDefn.FromXml(sefNode));
			}

			return new ActionInfo(hits, sefs);
		}
	}
}
