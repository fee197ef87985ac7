/*
 * Coroutine that downloads an image with WWW; on error it logs and stops without calling back,
 * otherwise it hands the texture to the callback, then disposes the request.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Solitaire.Utilities
{
    public static class TextureExtension
    {
        public static IEnumerator LoadTexture(this string url, Action<Texture2D> onLoaded)
        {
            var request = new WWW(url);
            yield return request;
            if (request.error != null)
            {
                DebugOut.Log("Texture {0}: {1}", url, request.error);
                request.Dispose();
                yield break;
            }
            onLoaded(request.texture);
            request.Dispose();
        }
    }
}
