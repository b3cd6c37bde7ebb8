#region

using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xml;

#endregion

namespace Item {
	/// <summary>
	/// Holds information about a package, such as RP, Aether, and a collection of package items.
	/// </summary>
	public class Package {
		public const string NodeName = "package";

		private readonly PackageItem rpItem;
		private readonly PackageItem aetherItem;
		private readonly List<PackageItem> items;

		/// <summary>
		/// Creates a new package object from the specified item collection.
		/// </summary>
		/// <param name="items">A collection of items to create the package object with.</param>
		public Package(IEnumerable<PackageItem> items) {
			// A null collection leaves items null. IsEmpty still returns true for it.
			if (items == null) {
				return;
			}

			this.items = new List<PackageItem>();
			foreach (PackageItem item in items) {
				// If a key repeats, the last RP or aether entry wins. Other items are kept in
				// order, duplicates included.
				if (item.ItemKey == ItemManager.RP_KEY) {
					rpItem = item;
				} else if (item.ItemKey == ItemManager.AETHER_KEY) {
					aetherItem = item;
				} else {
					this.items.Add(item);
				}
			}
		}

		/// <summary>
		/// Gets the amount of RP contained in this package.
		/// </summary>
		/// <value>The amount of RP contained in this package</value>
		public int RP {
			get { return rpItem == null ? 0 : rpItem.Amount; }
		}

		/// <summary>
		/// Gets the amount of Aether contained in this package.
		/// </summary>
		/// <value>The amount of Aether contained in this package</value>
		public int Aether {
			get { return aetherItem == null ? 0 : aetherItem.Amount; }
		}

		/// <summary>
		/// Gets the item collection of this package, not including RP or Aether.
		/// </summary>
		/// <value>The item collection of this package, not including RP or Aether</value>
		public IEnumerable<PackageItem> Items {
			get { return items; }
		}

		/// <summary>
		/// Creates an XMLNode from the package data of this package instance.
		/// </summary>
		/// <returns>An XMLNode with the package information stored in it.</returns>
		public XMLNode ToXml() {
			XMLNode result = new XMLNode(NodeName);

			// Zero RP or aether amounts are left out of the XML.
			if (rpItem != null && RP != 0) {
				result.AddNode(rpItem.ToXml());
			}

			if (aetherItem != null && Aether != 0) {
				result.AddNode(aetherItem.ToXml());
			}

			if (items != null && items.Count != 0) {
				foreach (PackageItem item in items) {
					XMLNode node = item.ToXml();
					if (node == null) {
						continue;
					}

					result.AddNode(node);
				}
			}

			return result;
		}

		/// <summary>
		/// Creates an instance of a package class using the XMLNode's data.
		/// </summary>
		/// <returns>The instance of the package class created, null if it failed.</returns>
		/// <param name="node">The xmlnode to create the package from.</param>
		public static Package FromXml(XMLNode node) {
			if (node == null || node.ElementName != NodeName) {
				return null;
			}

			// Invalid child items are dropped. An empty result still yields a Package, which
			// reports IsEmpty.
			var items = new List<PackageItem>();
			foreach (var child in node.GetNodesOfType(PackageItem.NodeName)) {
				PackageItem item = PackageItem.FromXml(child);
				if (item == null) {
					continue;
				}

				items.Add(item);
			}

			return new Package(items);

		}

		/// <summary>
		/// Copies the PackageItems into a List of UserItems, ignoring things such as currency, since these aren't items
		/// </summary>
		/// <returns></returns>
		public List<UserItem> CopyToUserItemList() {
			List<UserItem> list = new List<UserItem>();
			if (items == null) {
				return list;
			}
			foreach (PackageItem pItem in items) {
				list.Add(pItem.ToUserItem());
			}
			return list;
		} 

		/// <summary>
		/// Determines whether this instance is empty.
		/// </summary>
		/// <returns><c>true</c> if this instance is empty; otherwise, <c>false</c>.</returns>
		public bool IsEmpty() {
			return (RP == 0 && Aether == 0 && (items == null || !(items.Count > 0)));
		}

		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			builder.AppendFormat("\n[{0}]\n[{1}]", rpItem != null ? rpItem.ToString() : "RP=0", aetherItem != null ? aetherItem.ToString() : "Aether=0");
			if (items != null) {
				foreach (var item in items) {
					builder.AppendFormat("\n[{0}]", item);
				}
			}
			return builder.ToString();
		}
	}
}
