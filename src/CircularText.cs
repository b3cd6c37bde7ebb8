/*
 * Lays out a string one letter per pooled label on an arc centred above this object, either a true
 * circular arc or one shifted down to read as an oval. BuildText is the entry point: it hides
 * every pooled letter and falls back to the serialized label when given an empty string. It then
 * sizes the arc from the text length and takes each character from the pool, swinging it into
 * place with RotateAround about this object's position.
 */
using UnityEngine;
using System.Collections.Generic;

public class CircularText : MonoBehaviour
{
	[SerializeField]
	private GameObject TextPrefab;

	[SerializeField]
	private string label = "TEST";

	[SerializeField]
	private float maxRotationalSpread = 45.4f;

	[SerializeField]
	private float ovalFirstYRadius = 300f;

	[SerializeField]
	private float ovalSecondYRadius = 200f;

	[SerializeField]
	private bool createCircularText = false;
	
	// Start at at least this number.
	[SerializeField]
	private int numLettersToGenerateInitially = 20;
	
	private float rotationalSpread = 30f;
	private float rotationalOffset = 36f;

	private float circularRadius = 200f;


	private List<GameObject> letterPool = new List<GameObject>();

	void Awake()
	{
		// Clearing the prefab's text means every clone the pool instantiates starts blank.
		TextPrefab.GetComponent<UILabel>().text = string.Empty;
			
		// Each call activates the letter it returns, so Find never reuses one here; the loop
		// instantiates this many letters before all of them are hidden again.
		for(int i = 0; i < numLettersToGenerateInitially; i++)
		{
			GetLetterFromPool();
		}
		
		ReturnAllLettersToPool();
	}

	public void BuildText(string copy = "")
	{
		ReturnAllLettersToPool();
		
		if(copy.Length <= 0)
		{
			copy = label;
		}

		// The spread grows 3.5 degrees per character up to maxRotationalSpread: "TEST" gives 14
		// degrees, 12 characters give 42, and 13 or more hit the 45.4 default cap.
		rotationalSpread = copy.Length * 3.5f;
		if(rotationalSpread > maxRotationalSpread)
		{
			rotationalSpread = maxRotationalSpread;
		}

		if(createCircularText)
		{
			CreateCircularText(copy);
		}
		else
		{
			CreateOvalText(copy);
		}
	}

	private void ReturnAllLettersToPool()
	{
		foreach(GameObject g in letterPool)
		{
			g.SetActive(false);
			// RotateAround turns the letter as well as moving it, so its rotation must be reset
			// before reuse or angles would pile up across builds.
			g.transform.rotation = TextPrefab.transform.rotation;
		}
	}

	private GameObject GetLetterFromPool()
	{
		GameObject letter = letterPool.Find(g => !g.activeSelf);
		if(!letter)
		{
			letter = Instantiate(TextPrefab) as GameObject;
			letter.gameObject.transform.parent = this.transform;
			letter.transform.localScale = Vector3.one;
			letterPool.Add(letter);
		}
		letter.SetActive(true);
		return letter;
	}

	private void CreateCircularText(string copy)
	{
		int copyLength = copy.Length;
		// For "TEST" the step is 14/3, about 4.67 degrees. The angle -(step*i - spread/2) runs
		// from +7 for the first letter to -7 for the last, centring the word on the top of the
		// circle.
		float rotationsPerLetter = rotationalSpread / (copyLength - 1);
		for(int i = 0 ; i< copyLength; i++)
		{
			GameObject newLetter = GetLetterFromPool();
			newLetter.GetComponent<UILabel>().text =  copy[i].ToString();
			newLetter.gameObject.transform.localPosition = new Vector3(0f, circularRadius, 0f);
			newLetter.gameObject.transform.RotateAround (this.transform.position, new Vector3 (0f, 0f, 1f), -(rotationsPerLetter * i - (rotationalSpread / 2.0f)));
		}
	}

	private void CreateOvalText(string copy )
	{
		int copyLength = copy.Length;
		float rotationsPerLetter = rotationalSpread / (copyLength-1);
		for(int i = 0 ; i < copyLength; i++)
		{
			GameObject newLetter = GetLetterFromPool();
			newLetter.GetComponent<UILabel>().text =  copy[i].ToString();
			newLetter.gameObject.transform.localPosition = new Vector3(0f, ovalFirstYRadius, 0f);
			newLetter.gameObject.transform.RotateAround (this.transform.position, new Vector3(0f,0f,1f), -(rotationsPerLetter * i - rotationalSpread/2.0f) );
			// After rotating on a circle of ovalFirstYRadius, dropping y by ovalSecondYRadius
			// moves the arc's centre below this object.
			newLetter.gameObject.transform.localPosition = new Vector3(newLetter.gameObject.transform.localPosition.x, newLetter.gameObject.transform.localPosition.y - ovalSecondYRadius, 0f);
		}
	}
}
