/*
 * Plays a sound as a UIPanel scrolls sideways. Start stores the floored x clip offset. Update
 * sends each frame's floored offset to the currentOffset setter, which plays soundName and stores
 * the new value only when the change is large enough.
 */
using UnityEngine;

public class ComparisonEngineOffsetListener : MonoBehaviour
{
	#region SerializeFields
	[SerializeField] private UIPanel panel;
	[SerializeField] private string soundName;
	[SerializeField] int threshold = 20;
	#endregion SerializeFields

	#region Class members

	private int _currentOffset;
	#endregion Class members

	#region MonoBehaviour methods

	void Awake()
	{
		if( panel == null )
			panel = GetComponent<UIPanel>();
	}

	void Start()
	{
		_currentOffset = Mathf.FloorToInt( panel.clipOffset.x );
	}

	int currentOffset
	{
		set
		{
			// The stored offset changes only when a sound plays, so small moves add up. With
			// threshold 20 and a stored 5: a new value of 18 stays silent, 26 plays (the jump of
			// 21 is over 20), and 40 plays (a multiple of 20).
			if( _currentOffset != value && (Mathf.Abs( _currentOffset - value ) > threshold | (value % threshold) == 0 )  )
			{
				MakeSound();
				_currentOffset = value;
			}
		}
	}
	void Update()
	{
		currentOffset = Mathf.FloorToInt( panel.clipOffset.x );
	}

	private void MakeSound()
	{
		if( string.IsNullOrEmpty( soundName ) == false )
		{
			AR_AudioManager.Instance.PlaySound( soundName, transform );
		}
	}


	#endregion MonoBehaviour methods
}
