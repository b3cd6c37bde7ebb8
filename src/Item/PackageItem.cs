/*
 * Holds one entry of a package, an item key and amount plus a separate identifying Key, which
 * round-trips through an "item" XML node or becomes a UserItem.
 */
#region

using Xml;

#endregion

namespace Item {
	public class PackageItem {
		public const string NodeName = "item";

		public PackageItem(string key, string itemKey, int amount) {
			Key = key;
			ItemKey = itemKey;
			Amount = amount;
		}

		/// <summary>
		/// Key ends up null, not string.Empty, because the field initializer runs before this
		/// assignment.
		/// </summary>
		public PackageItem(string itemKey, int amount) : this(null, itemKey, amount) {}

		/// <summary>
		/// The Key of the item, used only for identification, NOT the item key
		/// </summary>
		public string Key = string.Empty;

		public string ItemKey { get; private set; }
		public int Amount { get; private set; }

		public XMLNode ToXml() {
			var node = new XMLNode(NodeName);
			node.SetAttribute("key", Key);
			node.SetAttribute("itemKey", ItemKey);
			node.SetAttribute("amount", Amount.ToString());
			return node;
		}

		public static PackageItem FromXml(XMLNode node) {
			if (node == null || node.ElementName != NodeName) {
				return null;
			}

			string itemKey = node.GetString("itemKey");
			int amount = node.GetInteger("amount", 1);

			// Missing item keys and zero or negative amounts yield null, which Package.FromXml
			// skips.
			if (string.IsNullOrEmpty(itemKey) || amount <= 0) {
				return null;
			}

			string key = node.GetString("key");

			return new PackageItem(key, itemKey, amount);
		}

		public UserItem ToUserItem() {
			return new UserItem(ItemKey, Amount);
		}

		public override string ToString() {
			// Prints ItemKey, not the identifying Key.
			return string.Format("Key={0}, Count={1}", ItemKey, Amount);
		}
	}
}
