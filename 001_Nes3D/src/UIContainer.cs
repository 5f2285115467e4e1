/*
 * Keeps the in-game UI container facing the camera at a fixed distance in front of it. The
 * distance and scale come from the camera's field of view and the scene scale, and are recomputed
 * whenever the scene scale setting changes. For a 60 degree field of view and a scene scale of 1,
 * scale is 0.5 and distance is 120 / Atan(0.5236) * 0.5, about 124.6.
 */
using System.ComponentModel;
using Nes3D.Utils;
using UnityEngine;

namespace Nes3D
{
    public class UIContainer : MonoBehaviour
    {
        private Transform target;
        private float distance = 20.0f;
        
        private void Start()
        {
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            // A CameraControl must exist in the scene when Start runs, or target is null and
            // LateUpdate fails.
            target = FindObjectOfType<CameraControl>().transform;
            Process();
        }

        private void OnSettingChanged(object sender, PropertyChangedEventArgs args)
        {
            if(args.PropertyName=="SceneScaleId")
                Misc.RunInMainThread(()=>Process());
        }

        private void Process()
        {
            var scale = Video3D.Ins.SceneScale * 0.5f;
            // The distance grows as the field of view narrows and scales linearly with the scene
            // scale.
            distance = 120 / Mathf.Atan(Mathf.Deg2Rad * Camera.main.fieldOfView / 2) * scale;
            
            // Container scale is half the scene scale, the same factor that goes into the
            // distance.
            transform.localScale = new Vector3(scale,scale,scale);
        }
        /// <summary>
        /// LateUpdate runs after every Update, so it copies the camera pose that was set this
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            transform.rotation = target.rotation;
            transform.position = target.position;
            // Translate with a relative Transform moves the container along the camera's own
            // forward axis.
            transform.Translate(new Vector3(0,0,distance),target);
        }
    }
}
