/*
 * Holds the choice buttons that UIDialog fills in, plus the component that positions them.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIChoices : MonoBehaviour
{	
	public UIDialog dialog;
	public DrawWorldToGUI snap;

	public List<UIChoice> Choices = new List<UIChoice>();

	void Start()
	{
		snap = GetComponent<DrawWorldToGUI>();
	}
}
