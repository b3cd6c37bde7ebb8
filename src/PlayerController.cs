/*
 * Moves and turns the object every frame from the Vertical and Horizontal input axes, scaled by
 * frame time. MovementDirty is set whenever either axis is nonzero.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{		
	public float forwardSpeed = 10f;
	public float backwardSpeed = 8f;
	public float rotationSpeed = 40f;

	public bool MovementDirty { get; set; }
	
	void Start()
	{
		MovementDirty = false;
	}


	void Update()
	{
		float movement = Input.GetAxis("Vertical");

		if (movement != 0)
		{
			transform.Translate( 0, 0, movement * Time.deltaTime * forwardSpeed );
			MovementDirty = true;
		}

		float rotation = Input.GetAxis( "Horizontal" );

		if( rotation != 0 )
		{
			transform.Rotate( Vector3.up, rotation * Time.deltaTime * rotationSpeed );
			MovementDirty = true;
		}
	}
}
