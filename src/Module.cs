using UnityEngine;

/// <summary>
/// One data module of a journal page template: a header, body copy, an optional tip box, a tinted
/// background and a picture. Fill shows a ModuleData; ToData reads the shown values back.
/// </summary>
public class Module : MonoBehaviour
{
    public UILabel HeaderLabel;
    public UILabel CopyLabel;
    public GameObject TipRoot;
    public UILabel TipHeaderLabel;
    public UILabel TipCopyLabel;
    public UIWidget Background;
    public UITexture Picture;

    private ModuleData data;

    public void Fill(ModuleData moduleData)
    {
        data = moduleData;
        if (moduleData == null)
        {
            return;
        }

        if (HeaderLabel != null) HeaderLabel.text = moduleData.Header;
        if (CopyLabel != null) CopyLabel.text = moduleData.Copy;
        if (TipRoot != null) TipRoot.SetActive(moduleData.Tip);
        if (TipHeaderLabel != null) TipHeaderLabel.text = moduleData.TipHeader;
        if (TipCopyLabel != null) TipCopyLabel.text = moduleData.TipCopy;
        if (Background != null) Background.color = moduleData.ColorTintBackground;
        if (Picture != null) Picture.mainTexture = moduleData.PictureTexture;
    }

    /// <summary>
    /// Values come from the widgets where they exist, otherwise from the data last filled in.
    /// </summary>
    public ModuleData ToData()
    {
        ModuleData result = new ModuleData();
        if (data != null)
        {
            result.Tip = data.Tip;
            result.Header = data.Header;
            result.Copy = data.Copy;
            result.TipHeader = data.TipHeader;
            result.TipCopy = data.TipCopy;
            result.ColorTintBackground = data.ColorTintBackground;
            result.PictureTexture = data.PictureTexture;
        }

        if (HeaderLabel != null) result.Header = HeaderLabel.text;
        if (CopyLabel != null) result.Copy = CopyLabel.text;
        if (TipRoot != null) result.Tip = TipRoot.activeSelf;
        if (TipHeaderLabel != null) result.TipHeader = TipHeaderLabel.text;
        if (TipCopyLabel != null) result.TipCopy = TipCopyLabel.text;
        if (Background != null) result.ColorTintBackground = Background.color;
        if (Picture != null) result.PictureTexture = Picture.mainTexture as Texture2D;
        return result;
    }
}
