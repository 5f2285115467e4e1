/*
 * A per-game record stored with protobuf-net under tags 1 to 4. Setting texture to a non-null
 * value also rebuilds sprite from it, while a null value is ignored. sprite itself carries no tag,
 * so after loading it exists only if the texture setter received a texture.
 */
using UnityEngine;
using ProtoBuf;

namespace Nes3D
{
    [ProtoContract]
    public class GameConfig
    {
        [ProtoMember(1)]
        public string id;
        [ProtoMember(2)]
        public string romPath;
        [ProtoMember(3)]
        public long lastTime;
        private Texture2D tex;
        [ProtoMember(4)]
        public Texture2D texture
        {
            get
            {
                return this.tex;
            }
            set
            {
                if(value != null)
                {
                    this.tex = value;
                    this.sprite = Sprite.Create(this.tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
        }
        public Sprite sprite { get; set; }

        /// <summary>
        /// Creates a blank RGB24 texture at ScreenRecorder size when none exists, then copies
        /// newTex's pixels into it. Apply runs even when newTex is null, so a blank texture still
        /// becomes a sprite. The sprite covers the whole texture, with its pivot at the centre.
        /// </summary>
        public void AssignGraphic(Texture2D newTex)
        {
            if (this.tex == null)
            {
                this.tex = new Texture2D(ScreenRecorder.SizeX, ScreenRecorder.SizeY, TextureFormat.RGB24, false);
            }
            if(newTex != null)
            {
                this.tex.SetPixels32(newTex.GetPixels32());
            }
            this.tex.Apply();
            this.sprite = Sprite.Create(this.tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }
}
