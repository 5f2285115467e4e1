/*
 * Component that holds a pattern and caches its own Transform in Awake.
 */
using UnityEngine;

namespace Nes3D
{
    using Utils;
    using Engine3D;

    public class ShapeObject : MonoBehaviour
    {
        public Pattern pattern;
        public Transform tran;

        private void Awake()
        {
            tran = transform;
        }
    }
}
