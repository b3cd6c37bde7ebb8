/*
 * Holds a room's ids, spawn roots, navmesh and camera defaults. It looks up player and mob spawn
 * points among direct children and builds bundle keys for explorable and battle rooms.
 */
using UnityEngine;
using Bundles;

public class RoomDefinition : MonoBehaviour
{
    public string roomID;
    public string battleID;
    public string displayedName;
    public Transform spawnPoint;
    public Transform mobSpawnPoint;
    public Mesh navmesh;
    public float cameraAngle = 315f;

    public Vector3 DefaultCameraAngles = new Vector3(40, 90, 0);

    /// <summary>
    /// Finds a direct child of spawnPoint by name; if none matches and allowDefault is set, the
    /// first child is returned instead.
    /// </summary>
    public Transform GetSpawnpoint(string name, bool allowDefault = true)
    {
        var spawnpoint = spawnPoint.FindChild(name);
        if (!spawnpoint && allowDefault)
        {
            spawnpoint = spawnPoint.GetChild(0);
        }
        return spawnpoint;
    }
    /// <summary>
    /// Scans mobSpawnPoint's direct children for the one nearest to position; ties keep the earlier
    /// child. Returns null when the root is unset or has no children.
    /// </summary>
    public Transform GetMobSpawnPoint(Vector3 position)
    {
        if (mobSpawnPoint)
        {
            Transform closestSpawn = null;
            foreach (Transform spawn in mobSpawnPoint)
            {
                if (closestSpawn == null)
                {
                    closestSpawn = spawn;
                }
                else if (Vector3.Distance(spawn.position, position) < Vector3.Distance(closestSpawn.position, position))
                {
                    closestSpawn = spawn;
                }
            }

            return closestSpawn;
        }

        return null;
    }

	/// <summary>
	/// A null or empty key gives null rather than a BundleKey.
	/// </summary>
	public static BundleKey CreateExplorableBundleKey(string roomKey)
	{
		if (string.IsNullOrEmpty(roomKey)){
			return null;
		}
		return new BundleKey(BundleType.ExplorableRoom,roomKey);
	}

	public static BundleKey CreateBattleBundleKey(string roomKey)
	{
		if (string.IsNullOrEmpty(roomKey)){
			return null;
		}
		return new BundleKey(BundleType.BattleRoom,roomKey);
	}
}
