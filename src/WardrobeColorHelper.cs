/*
 * Maps dye item keys to two-color palettes held in one static table filled by the static
 * constructor, so every lookup and random pick returns a list from that table. Item colors are
 * read back by parsing "RGBA(...)" text stored under the "clr1" and "clr2" detail keys into Unity
 * Color values. The remaining helpers keep no state: two conversions between the avatar's slot
 * enums, a brightness adjustment, and byte-to-float color conversions.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class WardrobeColorHelper {
    /// <summary>
    /// DyeItemToColor looks up an item definition key in the table these strings key; a definition
    /// key that equals none of them falls back to the blue and white pair.
    /// </summary>
    private const string StringBlackBlue = "DYE_BlackBlue";
    private const string StringBlueBlack = "DYE_BlueBlack";
    private const string StringBlueGrey = "DYE_BlueGrey";
    private const string StringBlueWhite = "DYE_BlueWhite";
    private const string StringBrownBlack = "DYE_BrownBlack";
    private const string StringBrownBlue = "DYE_BrownBlue";
    private const string StringGoldBlack = "DYE_GoldBlack";
    private const string StringGoldBlue = "DYE_GoldBlue";
    private const string StringGreenBlack = "DYE_GreenBlack";
    private const string StringGreenBrown = "DYE_GreenBrown";
    private const string StringGreenGrey = "DYE_GreenGrey";
    private const string StringMagentaGold = "DYE_MagentaGold";
    private const string StringMaroonSalmon = "DYE_MaroonSalmon";
    private const string StringOrangeBlack = "DYE_OrangeBlack";
    private const string StringOrangeBlue = "DYE_OrangeBlue";
    private const string StringPeagreenIndigo = "DYE_PeagreenIndigo";
    private const string StringPinkBlack = "DYE_PinkBlack";
    private const string StringPinkPurple = "DYE_PinkPurple";
    private const string StringPurpleBlack = "DYE_PurpleBlack";
    private const string StringPurpleWhite = "DYE_PurpleWhite";
    private const string StringRedBlack = "DYE_RedBlack";
    private const string StringRedBlue = "DYE_RedBlue";
    private const string StringRedGold = "DYE_RedGold";
    private const string StringRedWhite = "DYE_RedWhite";
    private const string StringTurquoiseLightblue = "DYE_TurquoiseLightblue";
    private const string StringWhiteBlack = "DYE_WhiteBlack";
    private const string StringYellowBlack = "DYE_YellowBlack";


    /// <summary>
    /// Holds 27 entries after the static constructor, each a two-element list of first then second
    /// color. Lookups hand out these same list objects, so a caller that edits a returned list
    /// changes that palette for every later caller.
    /// </summary>
    static Dictionary<string, List<Color32>> colorSets = new Dictionary<string, List<Color32>>();

    /// <summary>
    /// Stored as Color through the implicit Color32 conversion and turned back into Color32 when
    /// placed in the palette lists. Static field initializers run before the static constructor
    /// body, which is why these are already set when the lists are built.
    /// </summary>
    static Color ColorBlack = new Color32(45, 51, 60, 255);
    static Color ColorBlue = new Color32(57, 75, 193, 255);
    static Color ColorBrown = new Color32(128, 71, 0, 255);
    static Color ColorGold = new Color32(240, 183, 26, 255);
    static Color ColorGreen = new Color32(7, 158, 101, 255);
    static Color ColorGrey = new Color32(112, 112, 112, 255);
    static Color ColorIndigo = new Color32(74, 63, 135, 255);
    static Color ColorLightblue = new Color32(111, 201, 255, 255);
    static Color ColorMagenta = new Color32(246, 34, 117, 255);
    static Color ColorMaroon = new Color32(114, 27, 27, 255);
    static Color ColorOrange = new Color32(244, 87, 2, 255);
    static Color ColorPeagreen = new Color32(200, 246, 0, 255);
    static Color ColorPink = new Color32(255, 148, 255, 255);
    static Color ColorPurple = new Color32(123, 0, 188, 255);
    static Color ColorRed = new Color32(238, 0, 0, 255);
    static Color ColorSalmon = new Color32(240, 130, 115, 255);
    static Color ColorTurquoise = new Color32(30, 118, 126, 255);
    static Color ColorWhite = new Color32(255, 255, 255, 255);
    static Color ColorYellow = new Color32(255, 255, 0, 255);

    /// <summary>
    /// Dictionary.Add throws on a repeated key, so adding a dye whose key already exists makes the
    /// type fail to initialize and every later use of this class throw.
    /// </summary>
    static WardrobeColorHelper() {
        colorSets.Add(StringBlackBlue, new List<Color32> {ColorBlack, ColorBlue});
        colorSets.Add(StringBlueBlack, new List<Color32> {ColorBlue, ColorBlack});
        colorSets.Add(StringBlueGrey, new List<Color32> {ColorBlue, ColorGrey});
        colorSets.Add(StringBlueWhite, new List<Color32> {ColorBlue, ColorWhite});
        colorSets.Add(StringBrownBlack, new List<Color32> {ColorBrown, ColorBlack});
        colorSets.Add(StringBrownBlue, new List<Color32> {ColorBrown, ColorBlue});
        colorSets.Add(StringGoldBlack, new List<Color32> {ColorGold, ColorBlack});
        colorSets.Add(StringGoldBlue, new List<Color32> {ColorGold, ColorBlue});
        colorSets.Add(StringGreenBlack, new List<Color32> {ColorGreen, ColorBlack});
        colorSets.Add(StringGreenBrown, new List<Color32> {ColorGreen, ColorBrown});
        colorSets.Add(StringGreenGrey, new List<Color32> {ColorGreen, ColorGrey});
        colorSets.Add(StringMagentaGold, new List<Color32> {ColorMagenta, ColorGold});
        colorSets.Add(StringMaroonSalmon, new List<Color32> {ColorMaroon, ColorSalmon});
        colorSets.Add(StringOrangeBlack, new List<Color32> {ColorOrange, ColorBlack});
        colorSets.Add(StringOrangeBlue, new List<Color32> {ColorOrange, ColorBlue});
        colorSets.Add(StringPeagreenIndigo, new List<Color32> {ColorPeagreen, ColorIndigo});
        colorSets.Add(StringPinkBlack, new List<Color32> {ColorPink, ColorBlack});
        colorSets.Add(StringPinkPurple, new List<Color32> {ColorPink, ColorPurple});
        colorSets.Add(StringPurpleBlack, new List<Color32> {ColorPurple, ColorBlack});
        colorSets.Add(StringPurpleWhite, new List<Color32> {ColorPurple, ColorWhite});
        colorSets.Add(StringRedBlack, new List<Color32> {ColorRed, ColorBlack});
        colorSets.Add(StringRedBlue, new List<Color32> {ColorRed, ColorBlue});
        colorSets.Add(StringRedGold, new List<Color32> {ColorRed, ColorGold});
        colorSets.Add(StringRedWhite, new List<Color32> {ColorRed, ColorWhite});
        colorSets.Add(StringTurquoiseLightblue, new List<Color32> {ColorTurquoise, ColorLightblue});
        colorSets.Add(StringWhiteBlack, new List<Color32> {ColorWhite, ColorBlack});
        colorSets.Add(StringYellowBlack, new List<Color32> {ColorYellow, ColorBlack});
    }
    
    /// <summary>
    /// Returns the stored list itself, not a copy; an unknown definition key logs an error and
    /// yields the blue and white pair instead of throwing.
    /// </summary>
    public static List<Color32> DyeItemToColor(Item.UserItem i) {
        if (colorSets.ContainsKey(i.defn.key)) {
            return colorSets[i.defn.key];
        } else {
            Debug.LogError("Color set does not exist " + i.defn.key);
            return colorSets[StringBlueWhite];
        }
    }

    public static List<Color32> ReturnRandomDye() {
        // With integer arguments the upper bound is exclusive, so the index runs from 0 to 26 with
        // the current table.
        var randomDye = Random.Range(0, colorSets.Count);
        var count = 0;
        // The two numbers are concatenated with no separator, so index 5 of 27 logs as "Random
        // 527".
        Debug.Log("Random  " + randomDye + colorSets.Count);
        // Counts through the dictionary's enumeration order until the drawn index is reached, so
        // that order, not the declaration order, decides which palette an index picks.
        foreach (var item in colorSets) {
            if (randomDye == count) {
                return colorSets[item.Key];
            }
            count++;
        }
        return colorSets[StringBlueBlack];
    }
    /// <summary>
    /// True only when the details text contains "RGBA" after its first character; a null item,
    /// empty details or a match at position 0 all give false.
    /// </summary>
    public static bool CheckIfItemHasColor(Item.UserItem userItem) {
        if (userItem != null) {
            if (userItem.Details.ToString().Length > 0) {
                string details = userItem.Details.ToString();
                int indexOf = details.IndexOf("RGBA");
                if (indexOf > 0) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Adds two entries on every call: the colors parsed from the "clr1" and "clr2" detail strings,
    /// or Color.clear for both when the details text is empty.
    /// </summary>
    public static List<Color> GetColorOfItem(Item.UserItem i) {
        var colorOne = Color.clear;
        var colorTwo = Color.clear;
        var listOfColors = new List<Color>();
        if (i.Details.ToString().Length > 0) {
            var details = i.Details.ToString();
            colorOne = ReturnColorFromString(i.Details.GetString("clr1"));
            colorTwo = ReturnColorFromString(i.Details.GetString("clr2"));
        }
        listOfColors.Add(colorOne);
        listOfColors.Add(colorTwo);
        return listOfColors;
    }
    
    /// <summary>
    /// Strips ")" and "RGBA(" and parses the comma-separated parts into indices 0 to 3, which are
    /// r, g, b and a. For "RGBA(0.500, 0.200, 1.000, 1.000)" the parts are "0.500", " 0.200" and so
    /// on; float.Parse accepts the leading space. Text that is empty after stripping yields
    /// Color.clear, and fewer than four parts throws.
    /// </summary>
    private static Color ReturnColorFromString(string colorStr) {
        var color = Color.clear;
        colorStr = colorStr.Replace(")", string.Empty);
        colorStr = colorStr.Replace("RGBA(", string.Empty);
        if (colorStr.Length > 0) {
            var RGBA = colorStr.Split(","[0]);
            for (int i = 0; i < 4; ++i) {
                // InvariantCulture keeps parsing independent of the device locale's decimal
                // separator.
                color[i] = float.Parse(RGBA[i], CultureInfo.InvariantCulture);
            }
        }
        return color;
    }

    /// <summary>
    /// Uses the first "RGBA" in details when i is 0 and the last one otherwise, then reads the next
    /// 27 characters. That width fits "(0.500, 0.200, 1.000, 1.000" exactly: 1 + four 5-character
    /// numbers + three 2-character separators = 27, so each component needs three decimals.
    /// Substring throws if fewer than 27 characters follow.
    /// </summary>
    private static Color ReturnColorFromIndex(int i, string details) {
        var color = Color.clear;
        var index = i == 0 ? details.IndexOf("RGBA") : details.LastIndexOf("RGBA");
        details = details.Substring(index + 4, 27);
        details = details.Replace(")", string.Empty);
        details = details.Replace("(", string.Empty);
        if (details.Length > 0) {
            var RGBA = details.Split(","[0]);
            for (int j = 0; j < 4; ++j) {
                color[j] = float.Parse(RGBA[j], CultureInfo.InvariantCulture);
            }
        }
        return color;
    }
    
    /// <summary>
    /// Only Body, Hat and Mask are mapped; any other slot value falls back to Body.
    /// </summary>
    public static AvatarConfig.EquipableSlots ConvertAttachmentSlotToEquipableSlot(VisualAvatar.AttachmentSlot attachmentSlot) {
        if (attachmentSlot == VisualAvatar.AttachmentSlot.Body) {
            return AvatarConfig.EquipableSlots.Body;
        } else if (attachmentSlot == VisualAvatar.AttachmentSlot.Hat) {
            return AvatarConfig.EquipableSlots.Hat;
        } else if (attachmentSlot == VisualAvatar.AttachmentSlot.Mask) {
            return AvatarConfig.EquipableSlots.Mask;
        }
        return AvatarConfig.EquipableSlots.Body;
    }

    /// <summary>
    /// Reverses the mapping above, with the same fallback to Body for unmapped values.
    /// </summary>
    public static VisualAvatar.AttachmentSlot ConvertEquippableSlotToAttachmentSlot(
            AvatarConfig.EquipableSlots attachmentSlot) {
        if (attachmentSlot == AvatarConfig.EquipableSlots.Body) {
            return VisualAvatar.AttachmentSlot.Body;
        } else if (attachmentSlot == AvatarConfig.EquipableSlots.Hat) {
            return VisualAvatar.AttachmentSlot.Hat;
        } else if (attachmentSlot == AvatarConfig.EquipableSlots.Mask) {
            return VisualAvatar.AttachmentSlot.Mask;
        }
        return VisualAvatar.AttachmentSlot.Body;
    }
    
    /// <summary>
    /// A negative factor scales each channel by 1 + factor, so −0.25 keeps 75%. A positive factor
    /// moves each channel that fraction of the way toward 1, so 0.4 with 0.5 becomes 0.7.
    /// </summary>
    public static Color ChangeColorBrightness(Color color, float correctionFactor)
    {
        float red = (float)color.r;
        float green = (float)color.g;
        float blue = (float)color.b;

        // Factors from -1 to 1 keep channels that start between 0 and 1 inside that range; -1
        // gives black and 1 gives white.
        if (correctionFactor < 0)
        {
            correctionFactor = 1 + correctionFactor;
            red *= correctionFactor;
            green *= correctionFactor;
            blue *= correctionFactor;
        }
        else
        {
            red = (1 - red) * correctionFactor + red;
            green = (1 - green) * correctionFactor + green;
            blue = (1 - blue) * correctionFactor + blue;
        }
        // Built from r, g and b only, so the result's alpha is 1 whatever the input alpha was.
        var newColor = new Color( red, green, blue);
        return newColor;
    }

    /// <summary>
    /// Divides each byte by 255, so 255 becomes 1.0 and 128 becomes about 0.502, alpha included.
    /// </summary>
    public static Color convertFrom32ColortoColor(Color32 color32) {
        var color = new Vector4(
            color32.r/255f, 
            color32.g/255f, 
            color32.b/255f, 
            color32.a/255f);
        Color transformedColor = new Color(color.x, color.y, color.z, color.w);
        return transformedColor;
    }
    /// <summary>
    /// Applies the same scaling to plain ints, opaque by default; values outside 0 to 255 are not
    /// clamped, so 300 gives a channel above 1.
    /// </summary>
    public static Color createColorFromRGBA(int r, int g, int b, int a = 255)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }
}
