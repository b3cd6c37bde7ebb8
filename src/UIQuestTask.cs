/*
 * Shows one quest task row, with label text and a tick taken from either a condition or a task
 * description.
 */
using UnityEngine;
using Bundles;
using QuestSystem;

public class UIQuestTask : MonoBehaviour {

    QuestCondition condition;
    QuestTaskDescription decription;
    public UILabel conditionLabel;
    public UISprite tickSprite;
    public UISprite background;

    public void Populate(QuestCondition condition)
    {
        this.condition = condition;
        PopulateWithData();
    }

    public void Populate(QuestTaskDescription description)
    {
        decription = description;
        PopulateWithData();
    }

    /// <summary>
    /// A stored condition takes precedence over a description; the tick is only switched on here,
    /// never off.
    /// </summary>
    private void PopulateWithData()
    {
        if (condition != null)
        {
            conditionLabel.text = condition.ToString();

            if (condition.IsMet)
            {
                tickSprite.gameObject.SetActive(true);
            }
        }
        else if (decription != null)
        {
            conditionLabel.text = decription.Text;

			if (decription.IsComplete)
			{
				tickSprite.gameObject.SetActive(true);
			}
        }

    }

    public void AppendTextToDescription(string toAppend)
    {
        conditionLabel.text += toAppend;

        
    }
}
