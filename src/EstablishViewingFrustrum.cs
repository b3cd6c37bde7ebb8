/*
 * Fits invisible walls and two spring doors to the edges of whatever area the camera shows, with
 * sizes in the UI root's units. Start first measures the screen width and height, which also
 * switches the wide-screen background, and only then builds the colliders, because every size
 * below reads screenWidth and screenHeight. The left, right and roof walls get new BoxCollider2D
 * components placed at the view edges. The doors are resized and moved to just above the bottom
 * corners. The bottom edge marker is only moved and renamed.
 */
using UnityEngine;
using System.Collections;

public class EstablishViewingFrustrum : MonoBehaviour
{
    public Camera cam;
    public GameObject ConstructionPointLeft, ConstructionPointRight, ConstructionPointBottom, ConstructionPointRoof, LeftSpringDoor, RightSpringDoor;
    public UISprite LeftSpringDoorSprite, RightSpringDoorSprite;
    public GameObject WideScreenBGImages;
    public int screenWidth, screenHeight;
    public PhysicsMaterial2D wallMaterial;
    public LayerMask WallLayer;

    public FictionEngineSpinButton SpinButtonClass;

    private Rect screenFrustrum;

    public GameObject springDoorObject;

    private bool createWithSpringDoors = true;

    private float HeightOfSwingBridgeElement = 89f;

    private float objectWidth = 300f;
    // Use this for initialization
    void Start()
    {
        cam = GetComponentInParent<Camera>();

        CalculateScreenWidthAndHeight();
        CreateCollidersOnEdgeOfScreen();
    }

    void CreateCollidersOnEdgeOfScreen()
    {
        //The Left EDGE
        float xCoordinateOfLeftSide = cam.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0)).x;

        float xCoordinateOfRightSide = cam.ViewportToWorldPoint(new Vector3(1.0f, 0.0f, 0)).x;

        float yCoordinateOfRoof = cam.ViewportToWorldPoint(new Vector3(0.0f, 1.0f, 0)).y;

        float yCoordinateOfFloor = cam.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0)).y;

        BoxCollider2D LeftSide = ConstructionPointLeft.AddComponent<BoxCollider2D>();
        ConstructionPointLeft.transform.SetXPos(xCoordinateOfLeftSide);
        // Each side wall is 89 units shorter than the screen and its center is raised by 89. Its
        // center is also moved 200 local units outward: 300 - 100 for the right wall, and 100 -
        // 300 for the left.
        LeftSide.size = new Vector2(objectWidth, screenHeight-HeightOfSwingBridgeElement);
        LeftSide.center = new Vector2(LeftSide.center.x - objectWidth + 100, LeftSide.center.y + HeightOfSwingBridgeElement);
        LeftSide.sharedMaterial = wallMaterial;
        

        BoxCollider2D RightSide = ConstructionPointRight.AddComponent<BoxCollider2D>();
        ConstructionPointRight.transform.SetXPos(xCoordinateOfRightSide);
        RightSide.size = new Vector2(objectWidth, screenHeight-HeightOfSwingBridgeElement);
        RightSide.center = new Vector2(RightSide.center.x + objectWidth - 100, RightSide.center.y + HeightOfSwingBridgeElement); ;
        RightSide.sharedMaterial = wallMaterial;


        BoxCollider2D RoofSide = ConstructionPointRoof.AddComponent<BoxCollider2D>();
        ConstructionPointRoof.transform.SetYPos(yCoordinateOfRoof);
        // The roof spans the full screenWidth and its center is moved 200 local units up, away
        // from the screen.
        RoofSide.size = new Vector2(screenWidth, objectWidth);
        RoofSide.center = new Vector2(RoofSide.center.x, RoofSide.center.y + objectWidth - 100);
        RoofSide.sharedMaterial = wallMaterial;

        SetSizeOfSpringDoor(LeftSpringDoor, LeftSpringDoorSprite, true);
        SetPositionOfSpringDoor(LeftSpringDoor.gameObject.transform.parent.gameObject, true);

        SetSizeOfSpringDoor(RightSpringDoor, RightSpringDoorSprite, false);
        SetPositionOfSpringDoor(RightSpringDoor.gameObject.transform.parent.gameObject, false);

        // The bottom gets no collider here; its point is only moved to the floor line and renamed.
        ConstructionPointBottom.transform.SetYPos(yCoordinateOfFloor);
        ConstructionPointBottom.name = "Bottom Edge";

    }

    void SetPositionOfSpringDoor(GameObject g, bool left)
    {
        if (left == true)
        {
            // Viewport y 0.04 places the door pivot 4% of the view height above the bottom. The
            // 2.5 local offset then pulls it inward: rightward for the left door, leftward for the
            // right door.
            g.transform.position = cam.ViewportToWorldPoint(new Vector3(0f, 0.04f, 0f));
            
            g.transform.localPosition = new Vector3(g.transform.localPosition.x + 2.5f, g.transform.localPosition.y, g.transform.localPosition.z);
        }
        else
        {
            g.transform.position = cam.ViewportToWorldPoint(new Vector3(1f, 0.04f, 0f));

            g.transform.localPosition = new Vector3(g.transform.localPosition.x - 2.5f, g.transform.localPosition.y, g.transform.localPosition.z);
        }
    }

    void SetSizeOfSpringDoor(GameObject door, UISprite sprite, bool left)
    {
        // Each door takes half of what is left after a 506-unit middle gap. Integer division
        // truncates, so a screen 1366 wide gives (1366 - 506) / 2 = 430.
        sprite.width = ((screenWidth - 506)/2);; //Half of width with 50% margins
        BoxCollider2D colliderComponent = door.GetComponent<BoxCollider2D>();

        float widthOfSpringDoor = ((screenWidth - 506) / 2);
        colliderComponent.size = new Vector2(widthOfSpringDoor, objectWidth);
        // Centering the box at minus half its width makes it run from the door's origin into
        // negative local x.
        colliderComponent.center = new Vector2(-(widthOfSpringDoor/2), colliderComponent.center.y);
        
        
    }

    IEnumerator LockDoors(Rigidbody2D door)
    {
        yield return new WaitForSeconds(2.5f);
        door.isKinematic = true;
    }

    void CalculateScreenWidthAndHeight()
    {
        UIRoot root = gameObject.GetComponentInParent<UIRoot>();

        // Height comes straight from the UI root's manual height, while width is derived from the
        // camera so that it follows the aspect ratio.
        int screenHeightInLocalUnits = root.manualHeight;

        Vector3 xCoordinateOfLeftSide = cam.ViewportToWorldPoint(new Vector3(0.0f, 0, 0));
        Vector3 xCoordinateOfRightSide = cam.ViewportToWorldPoint(new Vector3(1.0f, 0, 0));

        //We need to mathematically preserve the decimal point and then round it as we need this to be more accurate with the aspect ratios.
        float screenWidthInLocalUnits = (Mathf.Abs(xCoordinateOfLeftSide.x) + Mathf.Abs(xCoordinateOfRightSide.x)) / (root.transform.localScale.x);

        // The float is truncated here, not rounded. The sum of the two absolute x values equals
        // the view width only when the view spans x = 0.
        this.screenWidth = (int)screenWidthInLocalUnits;

        this.screenHeight = screenHeightInLocalUnits;

        SwitchOnBackground();
    }
    void SwitchOnBackground()
    {
        float ScreenAspect = (float)screenWidth / (float)screenHeight;
        // For example, 1366 / 768 is about 1.78 and turns the wide-screen images on, while 1024 /
        // 768 is about 1.33 and turns them off.
        if (ScreenAspect > 1.4f)
        {
            WideScreenBGImages.SetActive(true);
        }
        else
        {
            WideScreenBGImages.SetActive(false);
        }
    }
}
