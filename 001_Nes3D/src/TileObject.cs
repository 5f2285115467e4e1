/*
 * Holds a tile, its 3D pattern and its shape on a scene object. Awake caches the transform, mesh
 * filter and mesh renderer so other code can use them without repeated lookups.
 */
using UnityEngine;

namespace Nes3D
{
    using Engine3D;

    public class TileObject : MonoBehaviour
    {
        public Tile tile;
        public Pattern3D pattern3D;
        public Shape shape;
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;
        public Transform tran;

        void Awake()
        {
            tran = transform;
            meshFilter = GetComponent<MeshFilter>();
            meshRenderer = GetComponent<MeshRenderer>();
        }
    }
}
