/*
 * Renders the main camera's view with a replacement shader into a 256x192 offscreen texture and
 * copies the result into a caller's Texture2D. Awake creates the render texture with a 24-bit
 * depth buffer, points this camera at it and disables the camera, so it renders only when asked.
 * Capture is a coroutine. It waits for the end of the frame, copies the main camera's pose,
 * background and field of view, renders, reads the pixels, then restores the previously active
 * render texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Nes3D
{
    [RequireComponent(typeof(Camera))]
    public class ScreenRecorder : MonoBehaviour
    {
        public const int SizeX = 256;
        public const int SizeY = 192;

        private Camera cam;
        private static RenderTexture renderTex;

        public Shader shader;

        private void Awake()
        {
            cam = GetComponent<Camera>();
            renderTex = new RenderTexture(SizeX, SizeY, 24, RenderTextureFormat.ARGB32);
            renderTex.Create();
            cam.targetTexture = renderTex;
            cam.enabled = false;
        }

        private void OnDestroy()
        {
            cam.targetTexture.Release();
        }

        public IEnumerator Capture(Texture2D ss)
        {
            yield return new WaitForEndOfFrame();

            var main = Camera.main;
            var current = RenderTexture.active;
            try
            {
                RenderTexture.active = cam.targetTexture;

                cam.backgroundColor = main.backgroundColor;
                cam.transform.position = main.transform.position;
                cam.transform.rotation = main.transform.rotation;
                cam.fieldOfView = main.fieldOfView;

                cam.RenderWithShader(shader, string.Empty);
                // ReadPixels reads from RenderTexture.active, which is why the camera's target was
                // made active. ss must be at least 256x192.
                ss.ReadPixels(new Rect(0, 0, SizeX, SizeY), 0, 0);
                ss.Apply();
            }
            finally
            {
                RenderTexture.active = current;
            }
        }
    }
}
