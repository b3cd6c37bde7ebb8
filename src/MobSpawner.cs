/*
 * Inspector data for a mob: key, name, avatar, speed, battle config, patrol points.
 */
using UnityEngine;

public class MobSpawner : MonoBehaviour 
{
	public string Key = null;
	public string Name = null;
	public string AvatarConfig = "Prefab:Prefabs/NPC/ENM_Bombardier"; 
	public float Speed = 0.5f;
	public string BattleConfig = null;
	
	public Transform[] patrolPoints = null;
}
