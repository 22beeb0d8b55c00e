/*
 * Turns Unity's multi-touch input on while at least one caller holds a tag, and off once the last
 * tag is released, like a reference count kept in a static list.
 */
using System.Collections.Generic;
using UnityEngine;

public class QmaMultiTouch
{
    public QmaMultiTouch()
    {
    }
    /// <summary>
    /// Must run before Valid or Invalid, because the tag list stays null until it is created here.
    /// </summary>
    public static void Initialize()
    {  
        tags = new List<string>();
        Input.multiTouchEnabled = false;
    }

    public static void Valid(string _tag)
    {
        if (_tag.Length <= 0)
        {
            return;
        }

        // Duplicate tags are allowed, so each Valid needs its own matching Invalid before
        // multi-touch turns off.
        tags.Add(_tag);
        Input.multiTouchEnabled = true;
    }

    public static void Invalid(string _tag)
    {
        if (_tag.Length <= 0)
        {
            return;
        }

        if (tags.Contains(_tag) == false)
        {
            return;
        }

        tags.Remove(_tag);

        if (tags.Count <= 0)
        {
            Input.multiTouchEnabled = false;
        }
    }

    private static List<string> tags = null;
}
