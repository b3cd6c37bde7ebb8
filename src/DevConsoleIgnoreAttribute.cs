/*
 * Declares empty marker attributes with no members that tag code with developer-console
 * categories.
 */
using System;
using UnityEngine;

public class DevConsoleIgnoreAttribute : System.Attribute
{
}


public class DevConsoleRecordingAttribute : System.Attribute
{
}


public class DevConsoleArtAttribute : System.Attribute
{
}


public class DevConsoleNonEssential : System.Attribute
{
}

public class DevConsoleCraftingRelated : System.Attribute
{
}

public class DevConsoleQA : System.Attribute
{
}
