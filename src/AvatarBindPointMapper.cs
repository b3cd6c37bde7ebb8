using UnityEngine;

/// <summary>
/// Put on a character model to name its bind points by hand. BattleAvatar reads the fields (an
/// unset one falls back to the avatar's transform) and then removes the mapper.
/// </summary>
public class AvatarBindPointMapper : MonoBehaviour
{
	public Transform Head;
	public Transform Centre;
	public Transform Weapon;
	public Transform Offhand;
	public Transform Alt_BP_A;
	public Transform Alt_BP_B;
	public Transform Alt_BP_C;
}
