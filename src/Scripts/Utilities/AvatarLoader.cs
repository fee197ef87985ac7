/*
 * Keeps a cache of sprites by name. When reuse is asked for and the name is cached, LoadImage
 * calls back at once. Otherwise it downloads from the URL in a coroutine on this component and
 * passes the texture to AddTexture, which builds a sprite, replaces any old entry under that name
 * and then calls back. Callers read the result through GetSprite, which gives null for a missing
 * or null name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solitaire.Utilities
{
    public class AvatarLoader : MonoBehaviour
    {
        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        public void LoadImage(string url, string name, Action<string, AvatarLoader> onLoaded, bool useLoaded)
        {
            if (useLoaded && this.sprites.ContainsKey(name))
            {
                onLoaded(name, this);
                return;
            }
            // A null or empty URL, with nothing reused, starts no download and never calls
            // onLoaded.
            if (!string.IsNullOrEmpty(url))
            {
                StartCoroutine(url.LoadTexture(texture => AddTexture(texture, name, onLoaded, true)));
            }
        }

        public void AddTexture(Texture2D texture, string name, Action<string, AvatarLoader> onAdded, bool replace)
        {
            // A null texture removes the name's sprite, yet the callback still runs, so GetSprite
            // then gives null.
            if (texture == null)
            {
                this.sprites.Remove(name);
            }
            else if (replace || !this.sprites.ContainsKey(name))
            {
                this.sprites[name] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            if (onAdded != null)
            {
                onAdded(name, this);
            }
        }

        public Sprite GetSprite(string name)
        {
            Sprite sprite;
            return name != null && this.sprites.TryGetValue(name, out sprite) ? sprite : null;
        }

        public void RemoveTexture(string name)
        {
            if (name != null)
            {
                this.sprites.Remove(name);
            }
        }

        public void Clear()
        {
            this.sprites.Clear();
        }
    }
}
