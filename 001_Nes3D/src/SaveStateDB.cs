/*
 * Keeps save slot metadata, made up of numbered slots and one quick-save slot, stored as a
 * protobuf list in sav.cfg in the data folder. A custom RuntimeTypeModel maps Texture2D through
 * Texture2DSur, so screenshots are stored as width, height, format and raw bytes. Awake loads the
 * list or, on any failure, builds 36 empty numbered slots. It then moves the quick-save entry out
 * into QuickSave. SaveConfig appends QuickSave only for the write, so the file keeps the shape
 * Awake expects.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Nes3D
{
    [ProtoContract]
    public class Texture2DSur
    {
        [ProtoMember(1)] private int width;
        [ProtoMember(2)] private int height;
        [ProtoMember(3)] private TextureFormat format;
        [ProtoMember(4)] private byte[] data;

        /// <summary>
        /// A null texture becomes null. Otherwise the raw bytes are stored with their format, so
        /// the texture can be rebuilt exactly.
        /// </summary>
        public static implicit operator Texture2DSur(Texture2D tex)
        {
            return tex == null
                ? null
                : new Texture2DSur {width = tex.width, height = tex.height, format = tex.format, data = tex.GetRawTextureData()};
        }

        /// <summary>
        /// Builds a new texture with no mipmaps and loads the bytes into it; Apply then uploads
        /// them.
        /// </summary>
        public static implicit operator Texture2D(Texture2DSur sur)
        {
            if (sur == null) return null;
            Texture2D tex = new Texture2D(sur.width, sur.height, sur.format, false);
            tex.LoadRawTextureData(sur.data);
            tex.Apply();
            return tex;
        }
    }

    [ProtoContract]
    public class SaveConfig : IItem
    {
        public const string QuickSaveName = "quick";

        private string slotId;
        private Texture2D tex;
        public string path;

        [ProtoMember(1)]
        public string SlotId
        {
            get { return slotId; }
            set
            {
                slotId = value;
                // The path is recomputed each time SlotId is set, including during
                // deserialization. SavFolder must already be absolute by then. For example, SlotId
                // "3" gives SavFolder/3.sav.
                path = value != null ? Path.Combine(SaveStateDB.SavFolder, SlotId + "." + Info.SavExt) : string.Empty;
            }
        }

        [ProtoMember(2)] public string gameId = string.Empty;

        [ProtoMember(3)]
        public Texture2D texture
        {
            get { return tex; }

            // Null values are ignored, so the existing texture and sprite are kept. Each non-null
            // value also rebuilds the sprite with a centered pivot.
            set
            {
                if (value != null)
                {
                    tex = value;
                    sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
        }

        [ProtoMember(4)] public long lastTime { get; set; }

        public Sprite sprite { get; set; }

        /// <summary>
        /// Reuses the existing texture and creates a 256x192 RGB24 texture only when there is none.
        /// The copy expects newTex to have the same size. When newTex is null, the sprite is still
        /// rebuilt from the current pixels.
        /// </summary>
        public void AssignScreenshot(Texture2D newTex)
        {
            if (tex == null)
                tex = new Texture2D(ScreenRecorder.SizeX, ScreenRecorder.SizeY, TextureFormat.RGB24, false);
            if (newTex != null)
                tex.SetPixels32(newTex.GetPixels32());
            tex.Apply();

            sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }

        public bool Empty => gameId == null || gameId.Equals(string.Empty);

        public bool IsQuickSave => SlotId.Equals(QuickSaveName);

        public string id => SlotId;

        public string title
        {
            get
            {
                var game = GameDB.Ins[gameId];
                return game == null ? string.Empty : game.title;
            }
        }

        public Sprite graphic => sprite;
    }

    public class SaveStateDB : MonoBehaviour
    {
        public static string SavFolder = "sav";

        private const string CfgFile = "sav.cfg";
        private const int MaxCount = 36;
        public static SaveStateDB Ins;

        private RuntimeTypeModel Serializer { get; set; }

        private string ConfigPath
        {
            get { return Path.Combine(Info.DataPath, CfgFile); }
        }

        public List<SaveConfig> SaveList { get; set; }
        public SaveConfig QuickSave { get; set; }

        /// <summary>
        /// "quick" returns QuickSave. Any other id is read as a 1-based slot number, so "1" gives
        /// SaveList[0]. A non-numeric id makes int.Parse throw.
        /// </summary>
        public SaveConfig this[string id] => id.Equals(Nes3D.SaveConfig.QuickSaveName) ? QuickSave : SaveList[int.Parse(id) - 1];

        private void Awake()
        {
            Ins = this;

            // Setting UseImplicitZeroDefaults to false makes zero values such as lastTime 0 be
            // written out explicitly instead of being left out.
            if (Serializer == null)
            {
                Serializer = TypeModel.Create();
                Serializer.Add(typeof(Texture2D), false).SetSurrogate(typeof(Texture2DSur));
                Serializer.UseImplicitZeroDefaults = false;
            }

            // Runs before any slot is created or loaded, so every SlotId setter builds its path
            // under the data folder.
            SavFolder = Path.Combine(Info.DataPath, SavFolder);
            Directory.CreateDirectory(SavFolder);

            try
            {
                SaveList = new List<SaveConfig>();
                using (var file = new FileStream(ConfigPath, FileMode.Open))
                {
                    Serializer.Deserialize(file, SaveList, typeof(List<SaveConfig>));
                }
            }
            catch (System.Exception e)
            {
                // Any failure, such as a missing file or bad data, replaces the list with 36 empty
                // slots with ids "1" to "36".
                Debug.Log(e.Message + "\n" + e.StackTrace);
                SaveList = new List<SaveConfig>();
                for (int i = 0; i < MaxCount; ++i)
                {
                    SaveList.Add(new SaveConfig
                    {
                        SlotId = (i + 1).ToString(),
                        gameId = string.Empty,
                        lastTime = 0
                    });
                }
            }

            // Walking backwards lets entries be removed without skipping the next one. If several
            // quick entries exist, all are removed and the lowest-indexed one ends up as
            // QuickSave.
            for (int i = SaveList.Count - 1; i >= 0; --i)
            {
                var e = SaveList[i];
                if (e.IsQuickSave)
                {
                    QuickSave = e;
                    SaveList.Remove(QuickSave);
                }
            }

            // A freshly built list has no quick entry, so one is created here.
            if (QuickSave == null)
                QuickSave = new SaveConfig
                {
                    SlotId = Nes3D.SaveConfig.QuickSaveName,
                    gameId = string.Empty,
                    lastTime = 0
                };
        }

        public void SaveConfig()
        {
            // QuickSave is added only for the write and removed afterwards, so SaveList keeps only
            // the numbered slots.
            SaveList.Add(QuickSave);
            using (var file = new FileStream(ConfigPath, FileMode.Create))
            {
                Serializer.Serialize(file, SaveList);
            }

            SaveList.Remove(QuickSave);
        }

        private void OnApplicationQuit()
        {
            SaveConfig();
        }
    }
}
