/*
 * Chooses between the low-poly and nebula skyboxes from the settings. Start builds the list,
 * applies the choice and subscribes to setting changes. A SkyboxId change reapplies at once on the
 * main thread, while a VrRuntimeId change reapplies after a short delay. Update refreshes the
 * active skybox every frame so its colors follow the palette.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Nes3D
{
    public class SkyboxManager : MonoBehaviour
    {
        private List<SkyboxWrapper> skyboxList;
        private SkyboxWrapper skybox;

        // Start is called before the first frame update.
        private void Start()
        {
            skyboxList = new List<SkyboxWrapper>();
            // List order defines the 1-based Skybox setting: 1 is low-poly and 2 is nebula.
            skyboxList.Add(GetComponent<SkyboxLowPoly>());
            skyboxList.Add(GetComponent<SkyboxNebulaOne>());
            UpdateSkybox();
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
        }

        private void OnDestroy()
        {
            SettingManager.Ins.PropertyChanged -= OnSettingChanged;
        }

        private void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SkyboxId")
            {
                // Handled through RunInMainThread, so the skybox and camera are changed on Unity's
                // main thread.
                Utils.Misc.RunInMainThread(
                    () =>
                    {
                        UpdateSkybox();
                    }
                );
            }
            else if (args.PropertyName == "VrRuntimeId")
            {
                Utils.Misc.RunInMainThread(
                    () =>
                    {
                        // A coroutine waits 0.2 s before reapplying the skybox to the main camera.
                        StartCoroutine(ChangeCamera());
                    }
                );
            }
        }

        private void UpdateSkybox()
        {
            Camera camera = Camera.main;
            // With no main camera, or one that is inactive, nothing changes; the null-conditional
            // gives null, which is not true.
            if (camera?.isActiveAndEnabled != true)
            {
                return;
            }
            RenderSettings.ambientIntensity = 0.3f;
            if (SettingManager.Ins.SkyboxEnable)
            {
                // The chosen skybox becomes the render skybox and is the only one left enabled.
                skybox = skyboxList[SettingManager.Ins.Skybox - 1];
                RenderSettings.skybox = skybox.skybox;
                foreach (SkyboxWrapper sb in skyboxList)
                {
                    if (sb == skybox)
                    {
                        sb.Enable = true;
                    }
                    else
                    {
                        sb.Enable = false;
                    }
                }
                camera.clearFlags = CameraClearFlags.Skybox;
            }
            else
            {
                skybox = null;
                RenderSettings.skybox = null;
                foreach (SkyboxWrapper sb in skyboxList)
                {
                    sb.Enable = false;
                }
                // With skyboxes off, all are disabled and the camera clears to a solid color.
                camera.clearFlags = CameraClearFlags.SolidColor;
            }
        }

        private void Update()
        {
            // Nothing is refreshed while skyboxes are off, since skybox is null then.
            skybox?.Refresh();
        }

        IEnumerator ChangeCamera()
        {
            yield return new WaitForSeconds(0.2f);
            UpdateSkybox();
        }
    }
}
