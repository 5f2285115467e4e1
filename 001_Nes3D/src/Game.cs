/*
 * Pairs a game Profile with its saved GameConfig. The ROM bytes come from the profile's asset, and
 * Is2D is fixed at construction. config is filled in after construction. romPath and isEmpty
 * tolerate a null config, but graphic, lastTime and AssignGraphic dereference it.
 */
using System;
using UnityEngine;

namespace Nes3D
{
    public class Game : IItem
    {
        private const string Profile2D = "2D Mode";
        public Profile profile;
        public GameConfig config;
        public byte[] data;

        public bool Is2D { get; }
        public Game(Profile p)
        {
            this.profile = p;
            this.data = profile.data.bytes;
            // An exact, case-sensitive match on the title.
            this.Is2D = this.title.Equals(Profile2D);
        }

        public string id { get { return profile.id; } }

        public string title { get { return profile.title; } }

        public Sprite graphic { get { return config.sprite; } }

        public void AssignGraphic(Texture2D newTex)
        {
            config.AssignGraphic(newTex);
        }
        public string romPath
        {
            get
            {
                if (config == null)
                {
                    return string.Empty;
                }
                return config.romPath;
            }
            set
            {
                if(config != null)
                {
                    config.romPath = value;
                }
            }
        }
        /// <summary>
        /// True when no ROM path is set, including when config is null.
        /// </summary>
        public bool isEmpty { get { return romPath.Equals(string.Empty); } }

        public long lastTime
        {
            get { return config.lastTime; }
            set { config.lastTime = value; }
        }
    }
}
