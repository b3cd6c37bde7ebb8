/*
 * On click, sets the recipe board panel's category to this component's category, if the panel is
 * found.
 */
using Item;
using UnityEngine;



public class SetBoardType : MonoBehaviour {


	public ItemCategory category;

	
	void OnClick () {

		UIRecipeBoardPanel panel = UIGamePanelManager.Instance.GetPanel<UIRecipeBoardPanel>(true);
		if(panel){
			panel.BoardCategory = category;
		}
	
	}
}
