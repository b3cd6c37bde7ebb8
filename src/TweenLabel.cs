/*
 * Counts a label's number up from StartNumber to EndNumber over time, starting in Start and
 * showing whole numbers.
 */
using UnityEngine;
using InteractionSystem;
using InteractionSystem.Actions;

public class TweenLabel : MonoBehaviour
{
	public UILabel label;
	public float StartNumber;
	private float currentNumber;
	public float TicksPerSec = 30;
	public float EndNumber = 25;
	public int DecimalPlace = 1;
	bool begin = false;

	public void SetCount(int count, int startCount = 0)
	{
		StartNumber = startCount;
		EndNumber = count;
		// The rate equals the target, so counting from 0 takes about one second. Example:
		// SetCount(50) runs at 50 per second.
		TicksPerSec = EndNumber;
	}

	// Use this for initialization
	void Start () 
	{
		// SetCount must be called before Start to affect the count; without a label nothing runs.
		if(!label) return;
		label.text = StartNumber.ToString();
		currentNumber = StartNumber;
		begin = true;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!begin) return;
		currentNumber += TicksPerSec * Time.deltaTime;
		if(currentNumber >= EndNumber)
		{
			currentNumber = EndNumber;
			begin = false;
		}
		// Values are truncated toward zero before display.
		label.text = ((int)currentNumber).ToString();
	}
}
