using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One spread of the postman's journal: the left page (slot A) and the right page (slot B), each a
/// template ID (index into the journal's template prefabs) and the module data in that template's
/// module order.
/// </summary>
[Serializable]
public class TemplateAsset : ScriptableObject
{
    public int SlotATemplateID;
    public List<ModuleData> SlotA = new List<ModuleData>();

    public int SlotBTemplateID;
    public List<ModuleData> SlotB = new List<ModuleData>();
}
