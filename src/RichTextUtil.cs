/*
 * Writes the given argument to the Unity log and does nothing else.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RichTextUtil
{
    public static void ParseUrlText(string args)
    {
        Debug.Log(args);
    }
}
