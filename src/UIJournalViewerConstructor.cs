/*
 * Keeps a single page template instance under a slot object. BuildSlot instantiates the prefab
 * chosen by template number from the viewer's FXPageTemplates, reusing the existing child when its
 * TemplateID already matches. FillSlot passes module data to that template. TemplateAssignee
 * caches the template, finding it among the slot's children when it isn't set.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIJournalViewerConstructor : MonoBehaviour {

    
    public UIJournalViewer journalViewer;
    
    JournalViewerTemplate _templateAssignee;
    public JournalViewerTemplate TemplateAssignee {
        get{
            if (_templateAssignee == null)
                if (JournalTransformPosition.GetComponentInChildren<JournalViewerTemplate>() != null)
                    _templateAssignee = JournalTransformPosition.GetComponentInChildren<JournalViewerTemplate>();
            return _templateAssignee;
        }
        set{
            _templateAssignee = value;
        }
    }

    bool occupied{
        get{
            if (JournalTransformPosition.transform.childCount > 0) {
                return true;
            }
            return false;
        }
    }
    
    public GameObject JournalTransformPosition;
    
   public void FillSlot( List<ModuleData> data){
        TemplateAssignee.Fill(data);
    }
    
    /// <summary>
    /// Falls back to this object as the slot and to the nearest parent viewer for the prefab list.
    /// </summary>
    public void BuildSlot(int templateNumber){
        if (JournalTransformPosition == null)
            JournalTransformPosition = gameObject;

        if (occupied){
            int temp = JournalTransformPosition.GetComponentInChildren<JournalViewerTemplate>().TemplateID;
            if (temp != templateNumber){      
                DestroyChildren(JournalTransformPosition.transform);
            } else {
                return;
            }
        }
        
        
        if (journalViewer == null)
            journalViewer = GetComponentInParent<UIJournalViewer>();
        GameObject go = NGUITools.AddChild( JournalTransformPosition, journalViewer.FXPageTemplates[templateNumber]);
        TemplateAssignee = go.GetComponent<JournalViewerTemplate>();
        
        if (TemplateAssignee == null){
            Debug.Log("Template assignee equals null");
            return;
        }
        TemplateAssignee.TemplateID = templateNumber;
    }
    
    /// <summary>
    /// DestroyImmediate removes the children within this call, before the new template is added;
    /// clearing TemplateAssignee makes the getter search again. This component's own transform is
    /// skipped when it is a child of the slot.
    /// </summary>
    private void DestroyChildren (Transform t){
        foreach ( Transform child in t.transform) {
            if (child.transform == transform)
                continue;
                        
            DestroyImmediate(child.gameObject);
        }
        TemplateAssignee = null;
    }
}
