using UnityEngine;

namespace Nes3D
{
    /// <summary>
    /// Has no behaviour of its own.
    /// </summary>
    public class Gaze : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
