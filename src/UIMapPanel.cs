/*
 * Map panel that turns off the player camera while shown and turns it back on when hidden. At
 * Start it puts the HUD in map mode and indexes every Region under Locations by its warp key. It
 * then fills each region with data fetched from the region controller under that key.
 */
using System.Collections.Generic;
using Map;
using UnityEngine;

public class UIMapPanel : UIGamePanel
{
    public Transform Locations;
    public Dictionary<string, Region> RegionsInfomation = new Dictionary<string, Region>();

    public override void Show()
    {
        base.Show();
        if (ExplorableRoomLogic.instance)
        {
            ExplorableRoomLogic.instance.playerCamera.cam.enabled = false;
        }
    }

    public override void Hide()
    {
        if (ExplorableRoomLogic.instance)
        {
            // The camera is re-enabled before the base Hide runs.
            ExplorableRoomLogic.instance.playerCamera.cam.enabled = true;
        }
        base.Hide();
    }

    void Start()
    {
        RegionsInfomation.Clear();
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Map;
        ConstructRegionsDictionary();
        SetMapData();
    }

    void ConstructRegionsDictionary()
    {
        Region[] info = Locations.GetComponentsInChildren<Region>();

        foreach (Region r in info)
        {
            // Dictionary.Add throws on a repeated warpLocationKey, which ends Start before
            // SetMapData runs.
            RegionsInfomation.Add(r.warpLocationKey, r);
        }
    }

    void HidePanel()
    {
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
    }

    void SetMapData()
    {
        foreach (KeyValuePair<string, Region> r in RegionsInfomation)
        {
            RegionData data = GameCore.Instance.RegionController.FetchRegion(r.Key);
            r.Value.Populate(data);
        }

    }
}
