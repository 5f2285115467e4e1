/*
 * Plays the emulator's sound through a looping AudioSource that Awake adds to this object, filling
 * each audio buffer straight from the engine in OnAudioFilterRead. Volume follows the Volume
 * setting, and a view change fades the sound in while the engine runs or out while it does not.
 * Awake must run before Start, because Start sets the volume on the source that Awake creates.
 */
using UnityEngine;
using System.Collections;
using System.ComponentModel;
using Nes3D.UI;
using Nes3D.Utils;

namespace Nes3D
{
    public class Speaker : MonoBehaviour
    {
        public Emulator emu;
        private AudioSource source;

        public bool enable { get; set; }
        // Use this for initialization
        void Start()
        {
            // Handlers are added here and removed in OnDestroy, so the static events hold no
            // reference to a destroyed speaker.
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            NOVRUIController.onViewChange += OnViewChanged;
            source.volume = SettingManager.Ins.Volume;
        }

        void OnDestroy()
        {
            SettingManager.Ins.PropertyChanged -= OnSettingChanged;
            NOVRUIController.onViewChange -= OnViewChanged;
        }

        void OnSettingChanged(object sender, PropertyChangedEventArgs arg)
        {
            if (arg.PropertyName == "VolumeId")
            {
                // Volume is set through RunInMainThread, because the AudioSource is a Unity object
                // and is touched on the main thread.
                Misc.RunInMainThread(() =>
                {
                    source.volume = SettingManager.Ins.Volume;
                });
            }
        }
        void Awake()
        {
            source = gameObject.AddComponent<AudioSource>();
            source.loop = true;
            source.Play();
        }

        /// <summary>
        /// Unity calls this on the audio thread with an interleaved sample buffer. The engine fills
        /// it in place, and the second argument tells it whether the output has more than one
        /// channel. With no engine, the buffer is left untouched.
        /// </summary>
        void OnAudioFilterRead(float[] data, int channels)
        {
            emu.engine?.ReadAudioData(data, channels > 1);
        }

        IEnumerator FadeOut()
        {
            // The step is 1/200 of the set volume, so a full fade takes 200 frames. At a volume of
            // 0.8, each frame moves 0.004.
            float step = SettingManager.Ins.Volume / 200;
            while (source.volume > 0)
            {
                source.volume = Mathf.Max(source.volume - step, 0);
                yield return null;
            }
        }
        IEnumerator FadeIn()
        {
            float step = SettingManager.Ins.Volume / 200;
            while (source.volume < SettingManager.Ins.Volume)
            {
                source.volume = Mathf.Min(source.volume + step, SettingManager.Ins.Volume);
                yield return null;
            }
        }

        void OnViewChanged()
        {
            Misc.RunInMainThread(() =>
            {
                if (Engine.Ins.IsRunning)
                {
                    // Stopping any running fade first keeps a fade in and a fade out from fighting
                    // over the volume.
                    StopAllCoroutines();
                    StartCoroutine(FadeIn());
                }
                else
                {
                    StopAllCoroutines();
                    StartCoroutine(FadeOut());
                }
            });
        }
    }
}
