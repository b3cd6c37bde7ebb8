/*
 * Gathers the Module components under this object and copies ModuleData into and out of them by
 * position. Because of [ExecuteInEditMode], Awake also runs in the editor. It finds the modules
 * and logs an error if there are none or TemplateID is still unset. Fill looks the modules up
 * again if they were never found. ToData reads them back in the same order, so its list can fill
 * another template with the same layout.
 */
using System;
using System.Collections.Generic;
using EvleNex;
using UnityEngine;

/// One per page, parent object of each data module we will populate
[ExecuteInEditMode]
public class JournalViewerTemplate : MonoBehaviour
{
    private Module[] modules;

    /// <summary>
    /// The value -1 means not yet assigned, and Awake reports it.
    /// </summary>
    public int TemplateID = -1;

    public IEnumerable<Module> Modules { get { return modules; } }

    private void FindModules()
    {
        modules = GetComponentsInChildren<Module>();
    }

    private void Awake()
    {
        FindModules();
        if (modules == null || modules.Length <= 0)
        {
            Debug.LogError("No children found under template " + gameObject.name + " no modules for xml information to be loaded into");
        }
        if (TemplateID < 0)
        {
            Debug.LogError("Template ID needs to set for " + gameObject.name);
        }
    }

    public void Fill(List<ModuleData> data)
    {
        if (data == null)
        {
            return;
        }
        if (modules == null)
        {
            FindModules();
        }
        // Data is paired with modules by index. With 3 modules and 2 entries, modules 0 and 1 are
        // filled, and module 2 logs an error and keeps its contents. Entries beyond the module
        // count are ignored.
        for (int i = 0; i < modules.Length; i++)
        {
            if (i >= data.Count)
            {
                Debug.LogError("More data than modules to fill. Possible mismatch of templates. ");
                continue;
            }
            modules[i].Fill(data[i]);
        }
    }

    public List<ModuleData> ToData()
    {
        List<ModuleData> list = new List<ModuleData>();
        // The list has one entry per module, in child order.
        foreach (Module module in modules)
        {
            list.Add(module.ToData());
        }
        return list;
    }
}
