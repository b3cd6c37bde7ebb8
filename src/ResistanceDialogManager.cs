using UnityEngine;
using Xml;
using ExeQ;

public class ResistanceDialogManager : MonoBehaviour {

    public UIDialog uiDialog;
    public TextAsset ResistanceText;

	// Use this for initialization
	void Start () {
        // Builds an execution graph from the XML text at start. The graph is only held in a local
        // variable.
        XMLNode mXMLNode = Xml.XMLNodeHandler.convert(ResistanceText.text);
        ExecutionGraph exg = new ExecutionGraph();
        exg.FromXML(mXMLNode);

	}
	
	// Update is called once per frame
	void Update () 
    {
        if (Input.GetKeyDown("space"))
        {
            
        }
	}
}
