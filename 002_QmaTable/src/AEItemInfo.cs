/*
 * Plain data record for one imported layer item: its index, name, layer type, pixel width and
 * height, and a color.
 */
using UnityEngine;

public class AEItemInfo
{
    public AEItemInfo(int idx_, string name_, AEPToUnity.Types.LayerType type_, int width_, int height_)
    {
        this.idx = idx_;
        this.name = name_;
        this.type = type_;
        this.width = width_;
        this.height = height_;

        // Without a color argument, the color is the default Color struct with all channels zero,
        // which is transparent black.
        color = new Color();
    }

    public AEItemInfo(int idx_, string name_, AEPToUnity.Types.LayerType type_, int width_, int height_, Color color_)
    {
        this.idx = idx_;
        this.name = name_;
        this.type = type_;
        this.width = width_;
        this.height = height_;
        this.color = color_;
    }

    public int idx { get; set; }
    public string name { get; set; }
    public AEPToUnity.Types.LayerType type { get; set; }
    public int width { get; set; }
    public int height { get; set; }
    public Color color { get; set; }
}
