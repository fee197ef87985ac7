// Stand-in for Unity's assets and web access (WWW over real HTTP, Texture2D, Sprite, silent audio, Resources).
using System;
using System.Buffers.Binary;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private volatile bool done;
        private byte[] data = new byte[0];

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, byte[] postData)
        {
            Fetch(url, postData);
        }

        private async void Fetch(string url, byte[] postData)
        {
            try
            {
                HttpResponseMessage response;
                if (postData == null)
                    response = await client.GetAsync(url);
                else
                {
                    var content = new ByteArrayContent(postData);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    response = await client.PostAsync(url, content);
                }
                data = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode)
                    error = $"{(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            done = true;
        }

        public string error { get; private set; }

        public string text => Encoding.UTF8.GetString(data);

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(data);
                return t;
            }
        }

        public override bool keepWaiting => !done;

        public void Dispose()
        {
            data = new byte[0];
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }

        public int height { get; private set; }

        /// <summary>
        /// Unity's LoadImage decodes PNG or JPG pixels and returns whether it succeeded. This one
        /// returns nothing, decodes no pixels and only reads a PNG's width and height from its
        /// header, so other data keeps the size the texture was made with.
        /// </summary>
        internal void LoadImage(byte[] data)
        {
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return;
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public void Play()
        {
        }
    }

    public static class Resources
    {
        // No asset files ship: an asset loads as a blank placeholder named after its path.
        public static T Load<T>(string path) where T : Object, new()
        {
            return new T { name = System.IO.Path.GetFileName(path) };
        }
    }
}
