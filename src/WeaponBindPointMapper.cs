/*
 * Holds five weapon bind-point transforms and draws a yellow sphere at each in the editor view,
 * stopping at the first unassigned one.
 */
using UnityEngine;

public class WeaponBindPointMapper : MonoBehaviour {

  public Transform W_BP_01;
  public Transform W_BP_02;
  public Transform W_BP_03;
  public Transform W_BP_04;
  public Transform W_BP_05;
	
  void OnDrawGizmos()
  {
    Transform[] transforms = {W_BP_01, W_BP_02, W_BP_03, W_BP_04, W_BP_05 };
    foreach(Transform t in transforms)
    {
      if (t == null)
        return;
      Gizmos.color = Color.yellow;
      Gizmos.DrawSphere(t.transform.position, 0.03f);
      Gizmos.color = Color.white;
    }
  }
}
