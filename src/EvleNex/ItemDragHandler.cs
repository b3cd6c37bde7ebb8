using UnityEngine;
using EvleNex;

namespace EvleNex
{
	/// <summary>
	/// Handles the dragging and dropping of 3D Assets
	/// </summary>
	public class ItemDragHandler : MonoBehaviour
	{
		public ItemDragHandler() {}

		void OnDrag()
		{
			AnswerNodeController AnsNC = GetComponent<AnswerNodeController>();
			if(AnsNC == null)
				return;

            // Hands over this node's details, then destroys the node at once, so it can start at
            // most one drag.
            SelectedObjectInstanceHandler.instance.PassDataAndBegin(AnsNC.ReturnDetails());

            NGUITools.DestroyImmediate(gameObject);
		}
	}
}
