/*
 * Drives one backdrop mesh whose size, offset, color, shadow receiving and visibility are set
 * through properties and applied to the renderer, transform and shared material each frame. A
 * static instance gives other code access. Whenever the engine's end event fires, the values reset
 * to a hidden 256x240 black quad at the origin. Update writes only values that changed, and apart
 * from visibility only while enabled.
 */
using UnityEngine;

namespace Nes3D.UI {
    public class Backdrop : MonoBehaviour {
        public Utils.PVector3 Size = new Utils.PVector3(Vector3.one);
        public Utils.PVector3 Offset = new Utils.PVector3(Vector3.zero);
        Material mal;
        MeshRenderer render;
        public static Backdrop Ins { get; private set; }

        void Awake() {
            Ins = this;
            // Setting mal.color changes the shared material, so every renderer that uses it
            // changes too.
            mal = GetComponent<MeshRenderer>().sharedMaterial;
            render = GetComponent<MeshRenderer>();
            RecvShadow = true;
            Enable = false;
        }

        void Start() {
            // Defaults are applied before subscribing, so the first frame starts from the same
            // state as after an end event.
            OnEnd();
            Engine.Ins.onEnd += OnEnd;
        }

        void OnDestroy() {
            // Unsubscribing keeps the engine from calling back into a destroyed component.
            Engine.Ins.onEnd -= OnEnd;
        }

        void OnEnd() {
            Size.content = new Vector3(256,240,1);
            Offset.content = Vector3.zero;
            Color = Color.black;
            RecvShadow = true;
            Enable = false;
        }

        public bool Enable { get; set; }
        public Color Color { get; set; }
        public bool RecvShadow { get; set; }

        void Update() {
            if(render.enabled != Enable) {
                render.enabled = Enable;
            }
            if(Enable) {
                if(mal.color != Color) {
                    mal.color = Color;
                }
                if(transform.localPosition != Offset) {
                    transform.localPosition = Offset;
                }
                if(transform.localScale != Size) {
                    transform.localScale = Size;
                }
                if(RecvShadow != render.receiveShadows) {
                    render.receiveShadows = RecvShadow;
                }
            }
        }

        public float SizeX { 
            get{ return Size.x; }
            set{ Size.x = value; }
        }
        public float SizeY { 
            get{ return Size.y; }
            set{ Size.y = value; }
        }
        public float SizeZ { 
            get{ return Size.z; }
            set{ Size.z = value; }
        }
        public float OfsX { 
            get{ return Offset.x; }
            set{ Offset.x = value; }
        }
        public float OfsY { 
            get{ return Offset.y; }
            set{ Offset.y = value; }
        }
        public float OfsZ { 
            get{ return Offset.z; }
            set{ Offset.z = value; }
        }

    }
}
