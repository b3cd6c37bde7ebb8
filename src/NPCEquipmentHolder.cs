/*
 * Switches a list of equipment objects on and off by index, one at a time, all at once, or from a
 * list of flags.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCEquipmentHolder : MonoBehaviour
{
	public List<GameObject> equipmentList;

	public void Equip(int index)
	{
		equipmentList[index].SetActive(true);
	}

	public void UnEquip(int index)
	{
		equipmentList[index].SetActive(false);
	}

	public void UnequipAll()
	{
		foreach(GameObject gameObj in equipmentList)
		{
			gameObj.SetActive(false);
		}
	}

	public void EquipAll()
	{
		foreach(GameObject gameObj in equipmentList)
		{
			gameObj.SetActive(true);
		}
	}

	public void SetActiveFromValues(List<bool> values)
	{
		// Stops at the shorter list and skips null entries: flags [true, false, true] over two
		// items turn item 0 on and item 1 off, and ignore the third flag.
		for(int valueIndex = 0; valueIndex < values.Count && valueIndex < equipmentList.Count; ++valueIndex)
		{
			if(equipmentList[valueIndex] == null)
				continue;
	
			if(values[valueIndex])
			{
				Equip(valueIndex);
			}
			else if(!values[valueIndex])
			{
				UnEquip(valueIndex);
			}
		}
	}
}
