// Stand-in for GalsavikRichText, a rich-text UI Text: a plain Text here (markup is kept as written, nothing is drawn).
using System;
using UnityEngine;
using UnityEngine.UI;

public class GalsavikRichText : Text
{
    // Called with a link's argument when a link in any rich text is clicked.
    public static Action<string> onLinkClick;

    public Color32 outLineColor;

    // The number of lines in the text.
    public int Lines { get { return string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length; } }
}
