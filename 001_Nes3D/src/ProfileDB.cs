/*
 * A ScriptableObject asset stores a list of Profile entries, each holding text fields, a TextAsset
 * and artwork, and exposes them read-only by index and count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Nes3D
{
    [System.Serializable]
    public class Profile
    {
        public string id;
        public string title = string.Empty;
        public string company = string.Empty;
        public string des = string.Empty;
        public TextAsset data;
        public Sprite artwork;
    }

    public class ProfileDB : ScriptableObject
    {
        [SerializeField] private List<Profile> profiles;

        public Profile this[int index] => profiles[index];

        public int Count => profiles.Count;
        private int ver = 1;
    }
}
