using System;
using UnityEngine;

/// <summary>
/// The sprites of one atlas view, by name.
/// </summary>
public class USpriteAtlas : MonoBehaviour
{
    [Serializable]
    public class SpritePair
    {
        public string name;
        public Sprite sprite;
    }

    public SpritePair[] sprites = new SpritePair[0];

    public SpritePair[] GetSprites()
    {
        return sprites;
    }

    /// <summary>
    /// Null when the atlas has no sprite of that name.
    /// </summary>
    public Sprite GetSprite(string name)
    {
        foreach (SpritePair pair in sprites)
        {
            if (pair.name == name) return pair.sprite;
        }
        return null;
    }
}
