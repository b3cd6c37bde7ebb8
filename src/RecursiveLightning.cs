/*
 * Builds a jagged lightning bolt with random branches between two tracked objects using
 * LineRenderers. Start creates or finds the start and end reference objects, parents startObject
 * and endObject to them, and creates the main and branch renderers only when both references
 * exist. LateUpdate follows the endpoints: every variationFrequency seconds it regenerates the
 * bolt, and on other frames it only moves the end points of the existing lines. Branch rolls are
 * stored per vertex, so the frames in between replay the same branch choices.
 */
using UnityEngine;
  
public class RecursiveLightning : MonoBehaviour {

	public Vector3 startPositionOffset = Vector3.zero;
	public float startWidth = 0.1f;
	public float endWidth = 0.1f;
	public int vertexCount = 17;
	public int maxBranchCount = 5;
	/// <summary>
	/// Percentages compared against a 0 to 100 roll.
	/// </summary>
	public float branchProbability = 33f;
	public float branchHitEndProbability = 33f;
	public bool startPositionAtSky;
	public float amplitude = 0.3f;
	public float branchAmplitude = 0.2f;
	public float variationFrequency = 0.1f;
	public Color endColor;
	public float widthGrowSpeed;
	public Transform startObject;
	public Transform endObject;
	public GameObject StartReference;
	public GameObject EndReference;
	public Vector3[] vertices;
	public BranchData[] branchDataList;
	public Vector3 firstVertexPosition;
	public Vector3 lastVertexPosition;
	public bool strikeOnStart;
	public Material myMaterial;
	/// <summary>
	/// Per-vertex branch rolls kept between regenerations; 101 marks a vertex that did not branch.
	/// </summary>
	public float[] randomBranchResult;
	public float[] randomBranchHitEnd;
	public LineRenderer lineRenderer;
	public GameObject[] branchGO;
	public LineRenderer[] branchRenderer;
	public float variationTimer;
	public bool generateVariation;
	public float length;
	public class BranchData
	{
		public Vector3[] branchVertices;
	}

	void Start () {	
		
		// Starting the timer at the threshold makes the first LateUpdate regenerate the bolt.
		variationTimer = variationFrequency;
		
		randomBranchResult = new float[vertexCount];
		randomBranchHitEnd = new float[vertexCount];
		branchDataList = new BranchData[maxBranchCount];
		for (int i=0; i<maxBranchCount; i++)
		{
			branchDataList[i] = new BranchData();
			branchDataList[i].branchVertices = new Vector3 [vertexCount];
		}

		//Find main Reference nodes
		if (startPositionAtSky)
		{
			StartReference = new GameObject();
			StartReference.name = "VFX_LightningRayStartSky";
			StartReference.transform.position = transform.position+startPositionOffset;
		}
		else
		{
			// When either reference is missing, no renderers are created, so lineRenderer stays
			// null and LateUpdate does nothing.
			StartReference = GameObject.Find("VFX_LightningRayStart");
		}
		
		if (StartReference)
		{
			// Zero local offset makes startObject follow its reference object.
			startObject.transform.parent = StartReference.transform;
			startObject.transform.localPosition = Vector3.zero;
		}
		
		if (startPositionAtSky)
		{
			EndReference = new GameObject();
			EndReference.name = "VFX_LightningRayEndSky";
			EndReference.transform.position = transform.position;
		}
		else
		{
			EndReference = GameObject.Find("VFX_LightningRayEnd");
		}
		if (EndReference)
		{
			endObject.transform.parent = EndReference.transform;
			endObject.transform.localPosition = Vector3.zero;
		}

		if (EndReference && StartReference)
		{
			lineRenderer = InitializeLineRenderer(transform, vertexCount);
			
			branchGO = new GameObject[maxBranchCount];
		    branchRenderer = new LineRenderer[maxBranchCount];
			
			for (int i=0; i<maxBranchCount; i++)
			{
	            branchGO[i] = new GameObject();
	            branchGO[i].transform.parent = transform;
	            branchRenderer[i] = InitializeLineRenderer(branchGO[i].transform, vertexCount);
			}
		}
	}

	void LateUpdate () {
		if (startObject && endObject && lineRenderer)
		{
		firstVertexPosition = startObject.position+startPositionOffset;
		lastVertexPosition = endObject.position;
		lineRenderer.SetWidth(startWidth, endWidth);
		
		variationTimer +=Time.deltaTime;
		
		// Main-bolt length, used to size branches that do not reach the end.
		length = (lastVertexPosition-firstVertexPosition).magnitude;
		
		if (variationTimer>=variationFrequency)
		{
			// In sky mode, the start offset is re-rolled within ±1 on x and z after each
			// regeneration, keeping y.
			StrikeLightning(vertexCount, lineRenderer, true);
			//Sky Special Hack
			if (startPositionAtSky) startPositionOffset = new Vector3(Random.Range(-1f,1f), startPositionOffset.y, Random.Range(-1f,1f));
			variationTimer = 0;
		}
		else
		{
			StrikeLightning(vertexCount, lineRenderer, false);
		}
		
		//Special Hack

		if (widthGrowSpeed!=0)
		{
			// Grows both widths by widthGrowSpeed per second; a negative value shrinks them.
			startWidth = startWidth + widthGrowSpeed*Time.deltaTime;
			endWidth = endWidth + widthGrowSpeed*Time.deltaTime;
			lineRenderer.SetWidth(startWidth, endWidth);
		}
		
		}
	}

	/// <summary>
	/// A new renderer stays disabled until a strike enables it, and its colour fades from white to
	/// endColor.
	/// </summary>
	LineRenderer InitializeLineRenderer(Transform refTransform, int vertexCount)
	{
		LineRenderer newRenderer = refTransform.gameObject.AddComponent<LineRenderer>();
        newRenderer.SetVertexCount(vertexCount);
        newRenderer.material = myMaterial;
        newRenderer.SetWidth(startWidth, endWidth);
        newRenderer.enabled = false;
		newRenderer.SetColors(Color.white,endColor);
		return newRenderer;
	}

	public void StrikeLightning(int vertexCount, LineRenderer lineRenderer, bool variation)
	{
		if (variation)
		{
			// Every branch is hidden first; only branches rolled on this pass are enabled again.
			for (int i=0; i<branchRenderer.Length; i++)
			{
				if (branchRenderer[i]) 
				branchRenderer[i].enabled = false;
			}
 
			vertices = new Vector3[vertexCount];
			// Facing startObject toward the end makes its right and up axes perpendicular to the
			// bolt for the sideways jitter.
			startObject.LookAt(endObject.position);
			int activeBranches = 0;
 
			vertices[0] = firstVertexPosition+startPositionOffset;
			lineRenderer.enabled = true;
	 
			// Go along each point and perform a quick random lerp with a random sideways offset.
			for (int i=1; i < vertexCount; i++)
			{
				// With 17 vertices, i = 1 gives 0.059 and a jitter factor capped at 5, while i = 8
				// gives 0.47 and about 2.1. The last vertex is overwritten after the loop.
				float subdivision = i*1.0f/vertexCount*1f;
				vertices[i] = Vector3.Lerp(firstVertexPosition+startPositionOffset, lastVertexPosition, subdivision)+
				 (startObject.right*Random.Range(-amplitude,amplitude)+startObject.up*Random.Range(-amplitude,amplitude))*(1f/Mathf.Max(subdivision, 0.2f));
				
				
				randomBranchResult[i] = Random.Range(0f,100f);
				// A branch needs a roll under the probability, a free branch slot, and at least
				// three remaining vertices; with 17 vertices, i can be at most 14.
				if(randomBranchResult[i] < branchProbability &&
				 activeBranches < maxBranchCount && 
				 vertexCount-i > 2)
				{
					if (branchRenderer[activeBranches])
					{
		            	branchRenderer[activeBranches].enabled = true;
		            	branchRenderer[activeBranches].SetWidth(Mathf.Lerp(startWidth*0.5f,endWidth,subdivision), endWidth);
		            	branchRenderer[activeBranches].SetVertexCount(vertexCount-i);
					}
						
		            bool stopBranch = false;
		            randomBranchHitEnd[i] = Random.Range(0f,100f);
					if (randomBranchHitEnd[i] < branchHitEndProbability)
						stopBranch = true;
					
		            StrikeBranch(vertexCount-i, activeBranches, vertices[i], stopBranch, variation);
		            activeBranches++;
				}
				else
				{
		            // 101 is above any 0 to 100 roll, so the replay below skips this vertex for
		            // probabilities up to 100.
		            randomBranchResult[i] = 101;
				}
			}

			vertices[vertexCount-1] = lastVertexPosition; 
			for (int i=0; i < vertexCount; i++) 
			{
					lineRenderer.SetPosition(i, vertices[i]); 
			}
		}
		else
		{
			// Between regenerations only the first and last points of the main line move; the
			// interior keeps the last generated shape.
			lineRenderer.SetPosition(0, firstVertexPosition+startPositionOffset);
			lineRenderer.SetPosition(vertexCount-1, lastVertexPosition);
			
			int activeBranches = 0;
			for (int i=1; i < vertexCount; i++)
			{
				// Replays the stored rolls, so branch indices line up with those assigned at
				// regeneration.
				if(randomBranchResult[i] < branchProbability)
				{
		            bool stopBranch = false;
					if (randomBranchHitEnd[i] < branchHitEndProbability)
						stopBranch = true;
		            StrikeBranch(vertexCount-i, activeBranches, vertices[i], stopBranch, variation);
		            activeBranches++;
				}
			}
		}
	}
	
	public void StrikeBranch(int branchVertexCount, int branchIndex, Vector3 newStartPoint, bool reachEnd, bool variation)
	{
		if (variation)
		{
			int vertexCount = branchVertexCount;
			
			LineRenderer lineRenderer = branchRenderer[branchIndex];

	        lineRenderer.SetVertexCount(vertexCount);
			// Branch length is proportional to its vertex share: main length 8 with 17 vertices
			// and a 10-vertex branch gives about 4.7.
			float length = (this.length/this.vertexCount)*vertexCount;
	 
	        branchDataList[branchIndex].branchVertices = new Vector3[vertexCount];
	 
	        branchDataList[branchIndex].branchVertices[0] = newStartPoint;
			
			// Go along each point and perform a quick random lerp with a random sideways offset.
	        if (reachEnd)
	        {
		        // A branch that reaches the end is interpolated from its start vertex to the
		        // bolt's end and pinned there.
		        for (int i=1; i < vertexCount; i++)
		        {
		            float subdivision = i*1.0f/vertexCount*1f;
		            branchDataList[branchIndex].branchVertices[i] = Vector3.Lerp(newStartPoint, lastVertexPosition, subdivision)+
		             (startObject.right*Random.Range(-branchAmplitude,branchAmplitude)+startObject.up*Random.Range(-branchAmplitude,branchAmplitude))*
		             (1f/Mathf.Max(subdivision, 0.2f));
		        }
	
		        branchDataList[branchIndex].branchVertices[vertexCount-1] = lastVertexPosition; 
			}
	        else
	        { 
	            // For a free branch, the helper object sits at the bolt start and faces the
	            // branch's start vertex, so the branch continues outward along that direction.
	            branchGO[branchIndex].transform.position = firstVertexPosition+startPositionOffset;
	            branchGO[branchIndex].transform.LookAt(newStartPoint);
	            
		        for (int i=1; i < vertexCount; i++)
		        {
		            float subdivision = i*1.0f/vertexCount*1f;
		            branchDataList[branchIndex].branchVertices[i] = 
		            Vector3.Lerp(newStartPoint, newStartPoint+branchGO[branchIndex].transform.forward*length, subdivision)+
		             (branchGO[branchIndex].transform.right*Random.Range(-branchAmplitude,branchAmplitude)+
		             branchGO[branchIndex].transform.up*Random.Range(-branchAmplitude,branchAmplitude))*
		             (1f/Mathf.Max(subdivision, 0.2f));
		        }
	
		        branchDataList[branchIndex].branchVertices[vertexCount-1] = newStartPoint+branchGO[branchIndex].transform.forward*length; 
				
			}
	 
	        for (int i=0; i < vertexCount; i++)
	        {
	            lineRenderer.SetPosition(i, branchDataList[branchIndex].branchVertices[i]);
	        }
		}
		else
		{
			LineRenderer lineRenderer = branchRenderer[branchIndex];
			// Between regenerations only the branch start, and for reaching branches the end, are
			// moved.
			lineRenderer.SetPosition(0, newStartPoint);
			
			if (reachEnd)
			lineRenderer.SetPosition(branchDataList[branchIndex].branchVertices.Length-1, lastVertexPosition);
		}
	}
}
