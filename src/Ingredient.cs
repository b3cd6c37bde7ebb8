/*
 * Models one recipe requirement as one of three kinds: a specific item with a count, any weapon of
 * a subcategory, or an amount of aether. CreateFromXML reads the node's "type" attribute, builds
 * the matching subclass and lets it fill its own fields from the same node. Each kind answers
 * whether the player holds enough (PlayerHas) and whether a supplied item fits (UsesItem).
 * CreateItemForPot combines the checks that kind runs and returns the key and quantity to place in
 * the pot, or null when a check fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Item;
using UnityEngine;

[Serializable]
public abstract class Ingredient {
   public abstract bool PlayerHas ();
   /// <summary>
   /// Base defaults reject every supplied item, build no pot item and read nothing from XML, so a
   /// subclass must override them to take part.
   /// </summary>
   public virtual bool UsesItem (UserItem suppliedItem) { return false; }
   public virtual UserItem CreateItemForPot (UserItem suppliedItem) { return null; }
   public virtual void FromXML (XMLNode xmlNode) { }

   public static Ingredient CreateFromXML (XMLNode node) {
      Ingredient ingredient = CreateIngredient (node.GetString ("type"));
      ingredient.FromXML (node);
      return ingredient;
   }

   /// <summary>
   /// The type strings are compared exactly and case-sensitively, so "Item" or "aether " fall
   /// through to the exception and abort creation of the ingredient.
   /// </summary>
   public static Ingredient CreateIngredient (string type) {
      if (type.Equals ("item")) {
         return new IngredientItem ();
      }

      if (type.Equals ("type")) {
         return new IngredientItemType ();
      }

      if (type.Equals ("aether")) {
         return new IngredientAether ();
      }

      throw new Exception ("Unknown ingredient type: " + type);
   }
}

[Serializable]
public class IngredientAether : Ingredient {
   public int amount;

   public IngredientAether () { }
   public IngredientAether (int amount) {
      this.amount = amount;
   }

   // Ingredient Overrides

   public override bool UsesItem (UserItem suppliedItem) {
      // A stack satisfies this only if it is aether and large enough; for example, with amount 5,
      // a CUR_Aether stack of 5 or more passes and a stack of 4 fails.
      if (suppliedItem.defn.key.Equals ("CUR_Aether") && suppliedItem.Count >= amount) {
         return true;
      }

      return false;
   }

   public override bool PlayerHas () {
      // Checks the ItemManager's Aether item rather than any supplied stack.
      var itemAether = ItemManager.Instance.Aether;

      if (itemAether.Count >= amount) {
         return true;
      }

      return false;
   }

   public override UserItem CreateItemForPot (UserItem suppliedItem) {
      if (!PlayerHas ()) {
         return null;
      }


      // The pot item always carries exactly the required amount, whatever the supplied stack held.
      return new UserItem ("CUR_Aether", amount);
   }

   public override void FromXML (XMLNode xmlNode) {
      // 1 is passed to GetInteger as the default for the amount.
      amount = xmlNode.GetInteger ("amount", 1);
   }
}

[Serializable]
public class IngredientItem : Ingredient {
   public UserItem item;

   public IngredientItem () { }

   public IngredientItem (UserItem item) {
      Debug.Log ("now setting ingredent item " + item.defn.name);
      this.item = item;
   }

   public override bool UsesItem (UserItem suppliedItem) {
      // Matches by definition key only; the count is checked separately in PlayerHas.
      return suppliedItem.defn.key.Equals (item.defn.key);
   }

   public override bool PlayerHas () {
      // Entries without a definition are skipped. SingleOrDefault throws if the list holds two
      // entries with the same key. For example, a requirement of 3 with a held count of 2 gives
      // false.
      UserItem playerItem = ItemManager.Instance.UserItemsToList ().SingleOrDefault (x => x.defn != null && x.defn.key == item.defn.key);
      if (playerItem != null && playerItem.Count >= item.Count) {
         return true;
      }

      return false;
   }

   public override UserItem CreateItemForPot (UserItem suppliedItem) {
      if (!UsesItem (suppliedItem)) {
         Debug.LogWarning ("Can't use this item [" + suppliedItem.ItemKey + "] Original item is    " + item.ItemKey);
         return null;
      }

      if (!PlayerHas ()) {
         Debug.LogWarning ("Player doesn't have this item [" + suppliedItem.ItemKey + "]");
         return null;
      }


      // Uses the supplied key with the recipe's count, not the supplied stack's count.
      UserItem userItemRequired = new UserItem (suppliedItem.ItemKey, item.Count);
      return userItemRequired;
   }

   public override void FromXML (XMLNode xmlNode) {
      ItemDefn defn = ItemManager.Instance.GetItemDefinition (xmlNode.GetString ("key"));

      // The item is built from the node's key and its amount, with 1 passed to GetInteger as the
      // default.
      item = new UserItem (xmlNode.GetString ("key"), xmlNode.GetInteger ("amount", 1));
   }
}

[Serializable]
public class IngredientItemType : Ingredient {
   public string itemType;

   public IngredientItemType () { }
   public IngredientItemType (string type) {
      itemType = type;
   }

   public override bool UsesItem (UserItem suppliedItem) {
      // hack to work around null check
      if (suppliedItem.defn.subCategory == null) {
         // An item with no subcategory never fits a type ingredient.
         return false;
      }

      return suppliedItem.defn.subCategory.Equals (itemType);
   }

   public override bool PlayerHas () {
      // going to start with hard coding the sub categories
      List<UserItem> weaponList = ItemManager.FilterUserItemsByCategory (ItemManager.Instance.UserItemsToList (), ItemCategory.Weapon);

      // Only weapon-category items count: the first one with a positive count and a subcategory
      // equal to itemType gives true.
      if (weaponList != null && weaponList.Count > 0) {
         for (int i = 0; i < weaponList.Count; i++) {
            if (weaponList[i].Count > 0 && weaponList[i].defn.subCategory == itemType) {
               return true;
            }
         }
      }

      return false;
   }

   public override UserItem CreateItemForPot (UserItem suppliedItem) {
      if (!UsesItem (suppliedItem)) {
         Debug.LogError ("Can't use this item [" + suppliedItem.ItemKey + "]");
         return null;
      }

      if (!PlayerHas ()) {
         Debug.LogError ("Player doesn't have this item [" + suppliedItem.ItemKey + "]");
         return null;
      }


      // A type ingredient always consumes exactly one matching item.
      UserItem userItemRequired = new UserItem (suppliedItem.ItemKey, 1);
      return userItemRequired;
   }

   public override void FromXML (XMLNode xmlNode) {
      // Reads the lowercase "itemtype" attribute, not "type", which CreateFromXML has already used
      // to pick the class.
      itemType = xmlNode.GetString ("itemtype");
   }
}
