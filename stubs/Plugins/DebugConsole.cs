// Stands in for the community in-game DebugConsole: Toggle shows or hides it; nothing is drawn.
public static class DebugConsole
{
    public static bool isVisible { get; private set; }

    public static void Toggle()
    {
        isVisible = !isVisible;
    }
}
