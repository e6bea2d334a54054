/*
 * Loads four sprite atlas prefabs from Resources at Init and indexes them two ways: by atlas type,
 * and every sprite by name in one flat table across all atlases. Both lookups return null for an
 * unknown key. Sprite names must be unique across the atlases, and Init must run only once,
 * because Dictionary.Add throws on a duplicate key.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteAtlasMgr{

    private Dictionary<string, USpriteAtlas> altas = new Dictionary<string, USpriteAtlas>();

    private Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    public static SpriteAtlasMgr Instance = new SpriteAtlasMgr();

    public void Init()
    {
        LoadSpriteAltas("mapBlocks");
        LoadSpriteAltas("items");
        LoadSpriteAltas("common");
        LoadSpriteAltas("monster");
    }

    private void LoadSpriteAltas(string type)
    {
        string baseUrl = "spriteatlas/" + type;
        GameObject obj = Resources.Load<GameObject>(baseUrl);
        USpriteAtlas usa = obj.GetComponent<USpriteAtlas>();
        altas.Add(type, usa);
        USpriteAtlas.SpritePair[] spritePairs = usa.GetSprites();
        foreach (USpriteAtlas.SpritePair item in spritePairs)
        {
            sprites.Add(item.name, item.sprite);
        }
    }

    public Sprite GetSprite(string name)
    {
        Sprite sprite;
        if (!sprites.TryGetValue(name, out sprite))
        {
            return null;
        }
        return sprite;
    }

    public Sprite GetSprite(string type, string name)
    {
        USpriteAtlas usa;
        if (!altas.TryGetValue(type, out usa))
        {
            return null;
        }
        return usa.GetSprite(name);
    }
}
