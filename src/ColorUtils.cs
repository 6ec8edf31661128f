using System.Globalization;
using UnityEngine;

/// <summary>
///     Provides methods for working with Color structures
/// </summary>
public class ColorUtils
{
    /// <summary>
    ///     Converts a <see cref="UnityEngine.Color32" /> to a hex string
    /// </summary>
    /// <param name="color">Color</param>
    /// <returns>Hex string</returns>
    public static string ColorToHex(Color32 color)
    {
        // Always eight uppercase digits, RRGGBBAA. Example: opaque orange (255,128,0,255) gives
        // "FF8000FF".
        return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
    }

    /// <summary>
    ///     Converts a hex string to a <see cref="UnityEngine.Color" />
    /// </summary>
    /// <param name="hex">Color as a hex string</param>
    /// <returns>Color object</returns>
    public static Color HexToColor(string hex)
    {
        // Both prefixes are removed wherever they appear, so "0xFF8000" and "#FF8000" parse the
        // same.
        hex = hex.Replace("0x", string.Empty);
        hex = hex.Replace("#", string.Empty);

        var alpha = (byte) 255;
        // Fewer than six digits makes Substring throw, and non-hex characters make Parse throw.
        var red = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        var green = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        var blue = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

        // Only exactly eight digits carry alpha. Six digits give opaque colour, and a seventh
        // digit is ignored.
        if (hex.Length == 8)
        {
            alpha = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
        }

        return new Color32(red, green, blue, alpha);
    }
}
