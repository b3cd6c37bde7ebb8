using System;
using UnityEngine;
using System.Collections.Generic;
using EvleNex;

namespace EvleNex
{
public class ConveyorBeltController : MonoBehaviour
{

	#region SerializeFields
	[SerializeField] AnswerNodeController answerNodePrefab;
	[SerializeField] QuestionPanelController questionPanel;
	#endregion SerializeFields

	#region Class members

	public UIGrid uiGrid;

	/// <summary>
	/// This counter is static and never reset, so answer node ids stay unique across every belt and
	/// reload in the session.
	/// </summary>
	private static int CurrentAnswerNodeId = 0;

	public UIGrid Grid
	{
		get { return uiGrid;}
	}
	#endregion Class members

	#region MonoBehaviour methods

	void Awake()
	{
		// questionPanel must be assigned, because the grid is taken from it here.
		uiGrid = questionPanel.Grid;
	}

	#endregion MonoBehaviour methods

	#region Class methods
	public void BuildPickets( ComparisonEngineDefinition ce, UserComparisonEngineData userCE )
	{
		if( ce == null || userCE == null ||
		   !uiGrid || !answerNodePrefab )
		{
			return;
		}

		XMLNode CE_XML = Xml.XMLNodeHandler.convert(ce.ComparisonEngineXml);
		List<XMLNode> picketNodes = CE_XML.GetNodesOfType("nodeDetails");
		// The order is randomised on every build, so pickets come out in a different order each
		// load.
		picketNodes.Shuffle();

		for (int i = 0; i < picketNodes.Count; i++)
		{
			//  Make sure it's in the object list so it can be managed by UIGrid
			GameObject newPicketGO = NGUITools.AddChild(uiGrid.gameObject, answerNodePrefab.gameObject);
			newPicketGO.name = "Answer " + i;

			AnswerNodeController newPickControl = newPicketGO.GetComponent<AnswerNodeController>();
			newPickControl.ProcessAndBuildNode(picketNodes[i], newPicketGO, CurrentAnswerNodeId++);

			// Nodes are still built when PicketStates is null; they are just not tracked in the
			// save.
			if( userCE.PicketStates != null )
				userCE.PicketStates.AddAnswerNode(newPickControl);
		}

		// The grid is relinked before repositioning, so the layout includes the new children.
		RefreshGridWindowLink();
		uiGrid.repositionNow = true;
	}

	/// <summary>
	/// This is a Fisher–Yates pass: index i swaps with a random index from i to the end. Range has
	/// an exclusive upper bound, so with 3 items, index 0 draws from 0..2.
	/// </summary>
	private List<XMLNode> Shuffle(List<XMLNode> list)
	{
		for (int i = 0; i < list.Count; i++)
		{
			XMLNode temp = list[i];
			int randomIndex = UnityEngine.Random.Range(i, list.Count);
			list[i] = list[randomIndex];
			list[randomIndex] = temp;
		}

		return list;
	}

	/// <summary>
	/// Relinks the grid with the question panel's window.
	/// </summary>
	public void RefreshGridWindowLink()
	{
		if (!uiGrid || !questionPanel)
			return;

		if (uiGrid)
			uiGrid.sorted = true;

		// Vacates the grid so that it 
		// could be used by another UIGrid ala UIWindow
		questionPanel.ResetGrid();

		// Puts the grid back into the UIGrid->UIWindow
		questionPanel.RefreshGrid();
	}
	#endregion Class methods
}
}
