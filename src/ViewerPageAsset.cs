/*
 * One journal page: the template to use and its module data, in module order.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ViewerPageAsset
{
    public int TemplateID;
    public List<ModuleData> TemplateModuleData = new List<ModuleData>();
}
