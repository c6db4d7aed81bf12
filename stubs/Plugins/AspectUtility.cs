// Stands in for the AspectUtility script (screen size helpers): a small replacement written for this project.
using UnityEngine;

public static class AspectUtility
{
    public static int screenWidth => Screen.width;

    public static int screenHeight => Screen.height;
}
