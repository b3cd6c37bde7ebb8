/*
 * Displays one entry of a loot table. SetItemIcon looks up the item, downloads its icon for the
 * player's gender into the texture and shows a count for stacks. SetAsReward marks the entry and
 * plays a highlight. FadeItemToGray tints the icon and count gray over about a quarter second.
 */
using UnityEngine;
using System.Collections;

public class UILootTableSection : MonoBehaviour
{
    public int index;
    public UITexture itemIcon;
    public UILabel itemCount;
    public UIPlayTween itemHighlightTweener;

    public TweenPosition itemTweenOut { get; private set; }
    public bool ActivatedAsReward { get; private set; }

    public void SetItemIcon(string itemKey, int amount)
    {
        Item.ItemDefn itemDefn = Item.ItemManager.Instance.GetItemDefinition(itemKey);
        if (itemDefn != null)
        {
            Bundles.BundleKey itemBundleKey = Item.ItemDefn.CreateIconBundleKey(itemKey, itemDefn.IsGendered, Singleton<GameCore>.Instance.PlayerAvatarConfig.gender);
            StartCoroutine(Bundles.BundleManager.Instance.DownloadAndSetUITexture(itemIcon, itemBundleKey, true, string.Empty));

            // Amounts of one or less leave the count label as it was.
            if (amount > 1)
            {
                itemCount.gameObject.SetActive(true);
                itemCount.text = amount.ToString();
            }
        }
        // Fetched even when the definition is missing, so itemTweenOut is set whenever SetItemIcon
        // runs.
        itemTweenOut = itemIcon.GetComponent<TweenPosition>();
    }

    public void SetAsReward()
    {
        ActivatedAsReward = true;
        if (itemHighlightTweener != null)
        {
            itemHighlightTweener.Play(true);
        }
    }

    public void FadeItemToGray()
    {
        StartCoroutine(GrayOutItem());
    }

    IEnumerator GrayOutItem()
    {
        Color gray = new Color(0.6f, 0.6f, 0.6f);
        Color countColor = itemCount.color;
        float amount = 0f;
        // amount rises by 4 per second, so after 0.25 s Lerp clamps at gray and the loop ends; it
        // also stops if the icon is destroyed. The icon starts from white, the count from its own
        // earlier colour.
        while (itemIcon != null && itemIcon.color != gray)
        {
            amount += Time.deltaTime * 4;
            itemIcon.color = Color.Lerp(Color.white, gray, amount);
            itemCount.color = Color.Lerp(countColor, gray, amount);
            yield return 0;
        }
    }
}
