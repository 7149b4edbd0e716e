/*
 * Fills every pixel of a texture with one color, then calls Apply so the change reaches the GPU.
 */
using UnityEngine;

public static class Texture2DExtensions {

    public static void SetColor(this Texture2D tex2, Color32 color)
    {
        Color32[] colors = tex2.GetPixels32();
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = color;
        }
        tex2.SetPixels32(colors);
        tex2.Apply();
    }
}
