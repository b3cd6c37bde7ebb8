/// <summary>
/// The map's regions and the rooms the player goes through.
/// </summary>
public partial class GameCore
{
    private Map.RegionController regionController;

    public Map.RegionController RegionController
    {
        get
        {
            if (regionController == null)
            {
                regionController = new Map.RegionController();
            }
            return regionController;
        }
    }
}
