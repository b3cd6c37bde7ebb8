/*
 * Serializable content for one template module: header and copy text, an optional tip, a
 * background tint and a picture.
 */
using System;
using UnityEngine;

[Serializable]
public class ModuleData
{
    public bool Tip;
    public string Header = string.Empty;
    public string Copy = string.Empty;
    public string TipHeader = string.Empty;
    public string TipCopy = string.Empty;
    public Color ColorTintBackground = Color.white;
    /// <summary>
    /// Each new instance creates its own 2×2 texture.
    /// </summary>
    public Texture2D PictureTexture = new Texture2D(2, 2);
}
