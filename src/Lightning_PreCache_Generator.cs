/*
 * Precomputes random lightning shapes into the assigned LightningSet. It runs in edit mode:
 * ticking doCacheSelectedData makes the next Update build the cache and clear the flag. Each shape
 * gets a jagged main ray of subdivisionCount vertices, plus one branch per subdivision with random
 * active and hit-target flags. Vertices run from the origin to this object's unit forward vector,
 * offset sideways along its right and up axes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Lightning_PreCache_Generator : MonoBehaviour {

	//Variation
	public LightningSet myActiveLightningSet;
	public int lightningVariations = 20;
	public int subdivisionCount = 15;
	public int maxBranchCount = 5;
	/// <summary>
	/// Branch and hit-end probabilities are percentages compared against a 0 to 100 roll.
	/// </summary>
	public float branchProbability = 33f;
	public float branchHitEndProbability = 90f;
	public bool doCacheSelectedData;
	public float amplitude = 0.35f;
	public float branchAmplitude = 0.15f;
	
	[System.Serializable]
	public class LightningData
	{
		public int maxBranchCount;
		public Vector3[] PC_Vertices;
		public bool[] PC_BranchActive;
		public bool[] PC_HitTarget;
		public LightningBranchData[] myLightningBranchData;
	}
	
	[System.Serializable]
	public class LightningBranchData
	{
		public float normalizedStart;
		public Vector3[] PC_Vertices;
	}

	void Update () {
		
		if (doCacheSelectedData)
		{
			CacheSelectedData();
			doCacheSelectedData = false;
			Debug.Log("Cache generated");
		}
	}

	public void CacheSelectedData()
	{
		// Replaces the whole array, so any previous cache is discarded.
		myActiveLightningSet.myLightningData = new LightningData[lightningVariations];
		
		for (int i=0; i<myActiveLightningSet.myLightningData.Length;i++)
		{
			myActiveLightningSet.myLightningData[i] = new LightningData();
			myActiveLightningSet.myLightningData[i].maxBranchCount = maxBranchCount;
			myActiveLightningSet.myLightningData[i].PC_Vertices = new Vector3[subdivisionCount];
			myActiveLightningSet.myLightningData[i].PC_BranchActive = new bool[subdivisionCount];
			myActiveLightningSet.myLightningData[i].PC_HitTarget = new bool[subdivisionCount];
			myActiveLightningSet.myLightningData[i].myLightningBranchData = new LightningBranchData[subdivisionCount];
			CalculateMainRay(ref myActiveLightningSet.myLightningData[i].PC_Vertices);
			int activeBranchCount = 0;
			
			for (int j=0; j<myActiveLightningSet.myLightningData[i].PC_BranchActive.Length;j++)
			{
				// Earlier subdivisions get the first chances, and once maxBranchCount flags are
				// set, later ones stay inactive.
				if (Random.Range(0f,100f)<branchProbability && activeBranchCount<maxBranchCount)
				{
				myActiveLightningSet.myLightningData[i].PC_BranchActive[j]=true;
				activeBranchCount++;
				};
				// Rolled independently of the active flag, so inactive branches can also be marked
				// as hitting the target.
				if (Random.Range(0f,100f)<branchHitEndProbability)
				myActiveLightningSet.myLightningData[i].PC_HitTarget[j]=true;
				
				myActiveLightningSet.myLightningData[i].myLightningBranchData[j] = new LightningBranchData();
				
				// Branch j gets subdivisionCount - j vertices; with 15 subdivisions, j = 5 gives
				// 10 vertices and normalizedStart 5/15 ≈ 0.333.
				myActiveLightningSet.myLightningData[i].myLightningBranchData[j].PC_Vertices = new Vector3[subdivisionCount-j];
				myActiveLightningSet.myLightningData[i].myLightningBranchData[j].normalizedStart = j*1.0f/subdivisionCount*1f;
				
				CalculateBranchRay(ref myActiveLightningSet.myLightningData[i].myLightningBranchData[j].PC_Vertices);
			}
		}	
	}
	
	public void CalculateMainRay(ref Vector3[] vertexList)
	{
		Vector3 firstVertexPosition = Vector3.zero;
		Vector3 lastVertexPosition = this.transform.forward;
		
		vertexList[0] = firstVertexPosition;
 		for (int i=1; i < vertexList.Length; i++)
        {
            // Offsets are scaled by 1 / max(subdivision, 0.2), so early vertices jitter most: with
            // 15 vertices, i = 1 gives a factor of 5 and i = 10 gives 1.5.
            float subdivision = i*1.0f/vertexList.Length*1f;
            vertexList[i] = Vector3.Lerp(firstVertexPosition, lastVertexPosition, subdivision);
             vertexList[i] = vertexList[i]+
             (this.transform.right*Random.Range(-amplitude,amplitude)+
             	this.transform.up*Random.Range(-amplitude,amplitude))*(1f/Mathf.Max(subdivision, 0.2f));
        }
        // Pins the final vertex exactly on forward, removing the jitter the loop added there.
        vertexList[vertexList.Length-1] = lastVertexPosition; 
	}

	/// <summary>
	/// Same construction as CalculateMainRay, applied to the shorter per-branch array; a one-vertex
	/// array ends up holding only forward.
	/// </summary>
	public void CalculateBranchRay(ref Vector3[] vertexList)
	{
		Vector3 firstVertexPosition = Vector3.zero;
		Vector3 lastVertexPosition = this.transform.forward;
		
		vertexList[0] = firstVertexPosition;
 		for (int i=1; i < vertexList.Length; i++)
        {
            float subdivision = i*1.0f/vertexList.Length*1f;
            vertexList[i] = Vector3.Lerp(firstVertexPosition, lastVertexPosition, subdivision);
             vertexList[i] = vertexList[i]+
             (this.transform.right*Random.Range(-amplitude,amplitude)+
             	this.transform.up*Random.Range(-amplitude,amplitude))*(1f/Mathf.Max(subdivision, 0.2f));
        }
        vertexList[vertexList.Length-1] = lastVertexPosition; 
	}

}
