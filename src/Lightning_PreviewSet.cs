/*
 * Draws cached lightning shapes between startPoint and endPoint while preview is on and a
 * material, both points and a set are assigned. A non-negative specificLightningID picks a fixed
 * shape; a negative one cycles through shapes every variationFrequency seconds. Child GameObjects
 * with LineRenderers are created on demand, one for the main ray and one per vertex for branches,
 * sized from shape 0. Cached local vertices are mapped into a frame at startPoint facing endPoint,
 * with x and y scaled by amplitudeAttenuation and z by the distance between the points.
 */
using UnityEngine;
  
public class Lightning_PreviewSet : MonoBehaviour {



	public bool preview;
	public int specificLightningID = -1;
	public LightningSet myActiveLightningSet;
	public int internalLightningID;
	public GameObject startPoint;
	public GameObject endPoint;
	public float variationFrequency = 0.1f;
	public float variationTimer;
	public Color startColor = Color.white;
	public Color endColor = Color.white;
	public float startWidth = 0.02f;
	public float endWidth = 0.006f;
	public float amplitudeAttenuation = 1f;
	public Material myMaterial;
	public LineRenderer mainRenderer;
	public LineRenderer[] branchRenderer;
	public GameObject mainRendererGO;
	public GameObject[] branchRendererGO;

	void Update () {
	
		if (preview && myMaterial && startPoint && endPoint &&	myActiveLightningSet)
		{
			// A positive ID at or past the set's length is ignored, so the previous shape keeps
			// showing.
			if (specificLightningID >= 0 && specificLightningID < myActiveLightningSet.myLightningData.Length) 
			{
				internalLightningID =specificLightningID;
			}
			if (specificLightningID < 0)
			{
				variationTimer += Time.deltaTime;

				// The timer resets to zero rather than subtracting, so leftover time is dropped;
				// at 60 fps with 0.1 seconds, the shape advances about every 6 frames.
				if (variationTimer >= variationFrequency)
				{
					internalLightningID ++;
			
					if (internalLightningID >= myActiveLightningSet.myLightningData.Length) 
					{
						internalLightningID =0;
					}
						variationTimer = 0;
				}
			}
			
			// Created once and reused; the transform is re-parented and re-zeroed every frame.
			if (!mainRendererGO)
			{
				mainRendererGO = new GameObject();
				mainRendererGO.name = "LightningRay";	
			}
		    mainRendererGO.transform.parent = transform;
		    mainRendererGO.transform.localPosition = Vector3.zero;
			
			
			

			
			
			if (!mainRenderer)
			{
			mainRenderer = mainRendererGO.AddComponent<LineRenderer>();
			}
			// Renderer counts come from shape 0, so every shape in the set is expected to share
			// its vertex count.
			mainRenderer.SetVertexCount(myActiveLightningSet.myLightningData[0].PC_Vertices.Length);
			mainRenderer.material = myMaterial;
        	mainRenderer.SetWidth(startWidth, endWidth);
        	mainRenderer.enabled = false;
			mainRenderer.SetColors(startColor,endColor);
			
			
			if (branchRendererGO == null)
			{
				branchRendererGO = new GameObject[myActiveLightningSet.myLightningData[0].PC_Vertices.Length];	
			}
			// If the vertex count changed, the old branch objects are destroyed and a fresh array
			// is allocated before the missing objects are filled in below.
			if (branchRendererGO.Length != myActiveLightningSet.myLightningData[0].PC_Vertices.Length)
			{
				for (int i=0; i<branchRendererGO.Length;i++)
				{
					if (branchRendererGO[i])
					{
					DestroyImmediate(branchRendererGO[i]);
					}
				}
				branchRendererGO = new GameObject[myActiveLightningSet.myLightningData[0].PC_Vertices.Length];
			}
			
			for (int i=0; i<branchRendererGO.Length;i++)
			{
				if (!branchRendererGO[i])
				{
					branchRendererGO[i] = new GameObject();
					branchRendererGO[i].name = "LightningRayBranch "+i;	
					branchRendererGO[i].transform.parent = transform;
					branchRendererGO[i].transform.localPosition = Vector3.zero;
				}
			}
			
			
			
		if (branchRenderer.Length != myActiveLightningSet.myLightningData[0].PC_Vertices.Length) 
		{
		branchRenderer = new LineRenderer[myActiveLightningSet.myLightningData[0].PC_Vertices.Length];
		}
	
		for (int i=0; i<branchRenderer.Length;i++)
		{
	if (!branchRenderer[i])
			{
		// Branch i gets count - i vertices, matching the generator's branch lengths.
		branchRenderer[i] = branchRendererGO[i].AddComponent<LineRenderer>();
        branchRenderer[i].SetVertexCount(myActiveLightningSet.myLightningData[0].PC_Vertices.Length-i);
        branchRenderer[i].material = myMaterial;
        branchRenderer[i].SetWidth(startWidth*0.5f, endWidth);
        branchRenderer[i].enabled = false;
		branchRenderer[i].SetColors(startColor,endColor);
			
			}
		}

			
			
			// Disabled during setup above and switched back on here each frame.
			mainRenderer.enabled = true;
			
			
			mainRenderer.SetWidth(startWidth, endWidth);
		mainRendererGO.transform.position = startPoint.transform.position;
	
		// LookAt turns the local z axis toward endPoint, so cached shapes stretch along the line
		// between the points.
		mainRendererGO.transform.LookAt(endPoint.transform.position);

		// Scaling z by this distance lands a vertex at z 1 on endPoint; for example, a distance of
		// 4 places a vertex at z 0.5 two units out.
		float distance =  (endPoint.transform.position-startPoint.transform.position).magnitude; 
		for (int i=0; i<myActiveLightningSet.myLightningData[internalLightningID].PC_Vertices.Length; i++)
		{
			mainRenderer.SetPosition(i, mainRendererGO.transform.TransformPoint(
			                         	myActiveLightningSet.myLightningData[internalLightningID].PC_Vertices[i].x*amplitudeAttenuation,
			                         	myActiveLightningSet.myLightningData[internalLightningID].PC_Vertices[i].y*amplitudeAttenuation,
			                         	myActiveLightningSet.myLightningData[internalLightningID].PC_Vertices[i].z*distance));
			for (int j=0; j<myActiveLightningSet.myLightningData[internalLightningID].myLightningBranchData.Length; j++)
			{
				// Each branch is disabled first, so only branches flagged active in the current
				// shape stay visible.
				branchRenderer[j].enabled = false;
				
				if (myActiveLightningSet.myLightningData[internalLightningID].PC_BranchActive[j])
				{
					branchRenderer[j].enabled = true;
					
		            branchRenderer[j].SetVertexCount(myActiveLightningSet.myLightningData[internalLightningID].myLightningBranchData[j].PC_Vertices.Length);
		            // Start width scales with normalizedStart: startWidth 0.02 at normalizedStart
		            // 0.5 gives 0.005, so early branches are thinnest.
		            branchRenderer[j].SetWidth(
		            	(startWidth*myActiveLightningSet.myLightningData[internalLightningID].myLightningBranchData[j].normalizedStart*0.5f), endWidth);
					
		            // Branch shapes also begin at the local origin, so each is drawn from
		            // startPoint toward endPoint in the same frame as the main ray.
		            branchRendererGO[j].transform.position = startPoint.transform.position;
         			branchRendererGO[j].transform.LookAt(endPoint.transform.position);
		            for (int k=0; k<myActiveLightningSet.myLightningData[internalLightningID].myLightningBranchData[j].PC_Vertices.Length; k++)
			{
			branchRenderer[j].SetPosition(k, branchRendererGO[j].transform.TransformPoint(myActiveLightningSet.myLightningData[internalLightningID].myLightningBranchData[j].PC_Vertices[k].x*amplitudeAttenuation,
				                                                  myActiveLightningSet.myLightningData[internalLightningID].myLightningBranchData[j].PC_Vertices[k].y*amplitudeAttenuation,
				                                                  myActiveLightningSet.myLightningData[internalLightningID].myLightningBranchData[j].PC_Vertices[k].z*distance));
			}
				}
			}
		}
		}
	}
}
