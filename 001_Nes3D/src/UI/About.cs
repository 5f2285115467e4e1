using UnityEngine;
using UnityEngine.UI;

namespace Nes3D.UI {
    public class About : MonoBehaviour {
        public Text[] texts;

        void Awake() {
            // At least four texts must be assigned, or indexing throws.
            texts[0].text = "3dSenPC";
            texts[1].text = "Version " + "0.8.2";
            texts[2].text = "©2018 Valtedor Studio";
            texts[3].text = "All Rights Reserved.";
            foreach(Text t in texts) {
                t.gameObject.SetActive(true);
            }
        }
    }
}
