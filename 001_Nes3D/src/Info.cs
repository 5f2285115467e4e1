/*
 * Holds app-wide constants for the title, save and 3dn formats and file extensions, plus static
 * paths that Awake sets. AppPath is the parent of Unity's data folder and DataPath is Unity's
 * persistent data folder. Until Awake runs, both are null, so PathQuickSav is null and Path3DN is
 * just "/3dn/". Anything that builds paths from them must run after this Awake.
 */
using System;
using System.IO;
using UnityEngine;

namespace Nes3D
{
    public class Info : MonoBehaviour
    {
        public const string Version = "0.8.2";
        public const string Title = "3dSenPC";
        public const uint AppId = 0;
        public const string Author = "Valtedor Studio";
        public const string SavFormat = "1";
        public const string SavSignature = "SaveState";
        public const string Format3DN = "2";
        public const string SavExt = "sav";
        public const string Ext3DN = "3dn";
        public const string BakExt = "bak";
        public const string RomExt = "nes";
        public const string ZippedRomExt = "zip";
        public const string QuickSave = "quick.sav";

        public static string RomPath { get; set; } = string.Empty;
        public static string RomName { get; set; } = string.Empty;

        public static string AppPath { get; private set; }

        public static string DataPath { get; private set; }

        public static string PathQuickSav => DataPath;

        public static string Path3DN => AppPath + "/3dn/";

        private void Awake()
        {
            AppPath = Directory.GetParent(Application.dataPath).FullName;
            DataPath = Application.persistentDataPath;
        }
    }
}
