/*
 * Loads per-game configs from rom.cfg in Info.DataPath with a protobuf-net model that serializes
 * Texture2D through the Texture2DSur surrogate. It then builds a map of Game objects keyed and
 * sorted by id, one for each profile of demoProfileDB, and attaches the matching config or a fresh
 * empty one. On quit, SaveConfig writes the configs of all current games back to the same file.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.IO;

namespace Nes3D
{
    public class GameDB : MonoBehaviour
    {
        private const string CfgFile = "rom.cfg";
        public static GameDB Ins;
        public ProfileDB profileDB;
        public ProfileDB demoProfileDB;
        public ProfileDB demoVRProfileDB;
        private List<GameConfig> configDB;
        public SortedList<string, Game> gameDB;

        private ProtoBuf.Meta.RuntimeTypeModel Serializer { get; set; }

        /// <summary>
        /// Every lookup and every game built in Awake goes through this property, so only
        /// demoProfileDB is used.
        /// </summary>
        public ProfileDB ProfileDB
        {
            get { return this.demoProfileDB; }
        }

        public int Count
        {
            get { return this.gameDB.Count; }
        }

        public Game this[string id]
        {
            get { return this.GetGameWithId(id); }
        }

        Game GetGameWithId(string id)
        {
            Game item;
            // An unknown id leaves item null, so the indexer returns null.
            gameDB.TryGetValue(id, out item);
            return item;
        }

        void Awake()
        {
            var path = Path.Combine(Info.DataPath, CfgFile);
            if (Serializer == null)
            {
                Serializer = ProtoBuf.Meta.TypeModel.Create();
                Serializer.Add(typeof(Texture2D), false).SetSurrogate(typeof(Texture2DSur));
                // Makes protobuf-net write zero and default values explicitly instead of treating
                // them as implied.
                Serializer.UseImplicitZeroDefaults = false;
            }
            // Any failure, such as a missing or corrupt file, falls back to an empty list, so
            // every game then gets a fresh config.
            try
            {
                this.configDB = new List<GameConfig>();
                using (var fs = new FileStream(path, FileMode.Open))
                {
                    this.Serializer.Deserialize(fs, this.configDB, typeof(List<GameConfig>));
                }
            }
            catch(Exception)
            {
                this.configDB = new List<GameConfig>();
            }
            this.gameDB = new SortedList<string, Game>();
            for(var i = 0; i < this.ProfileDB.Count; ++i)
            {
                var game = new Game(this.ProfileDB[i]);
                // Takes the first config with this id; later duplicates from the file are dropped
                // at the next save.
                game.config = this.configDB.Find(config => config.id == game.id);
                if(game.config == null)
                {
                    game.config = new GameConfig() { id = game.id, romPath = string.Empty };
                }
                // A duplicate profile id replaces the earlier Game.
                this.gameDB[game.id] = game;
            }

            // Set only after the map is complete, so Ins never refers to a half-built database.
            Ins = this;
        }

        public void SaveConfig()
        {
            // Rebuilt from the current games, so configs whose id has no profile are not written
            // back.
            this.configDB.Clear();
            foreach (var game in this.gameDB.Values)
            {
                this.configDB.Add(game.config);
            }
            // FileMode.Create truncates any existing file before writing.
            using (var stream = new FileStream(Path.Combine(Info.DataPath, CfgFile), FileMode.Create))
            {
                this.Serializer.Serialize(stream, this.configDB);
            }
        }

        public IList<Game> GetList()
        {
            // The live value view of the sorted map, in id order.
            return this.gameDB.Values;
        }

        /// <summary>
        /// Sorts a copy, so the stored order is left unchanged.
        /// </summary>
        public List<Game> GetList(Comparison<Game> com)
        {
            var list = new List<Game>(this.gameDB.Values);
            list.Sort(com);
            return list;
        }

        void OnApplicationQuit()
        {
            SaveConfig();
        }
    }
}
