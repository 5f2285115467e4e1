/*
 * Plays short UI sounds on one AudioSource and background music on another, with both volumes
 * scaled by SettingManager. Start takes the first two AudioSource components on the object, picks
 * a random track and begins a fade-in. Update then fades the music out while Engine reports
 * running, fades it back in when it stops, and picks a new track whenever the current one ends
 * while music is enabled. The fades set musicEnable, and Update and OnSettingChanged read it.
 * Setting changes arrive through PropertyChanged and are applied on the main thread.
 */
using UnityEngine;
using System.Collections;

namespace Nes3D
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so other scripts can use it from their own Start.
        /// </summary>
        public static AudioManager Ins;

        public AudioSource soundPlayer;
        public AudioSource musicPlayer;
        private AudioSource[] players;
        public AudioClip[] sounds;
        public AudioClip[] musics;
        public float musicVolume;
        public float soundVolume;

        /// <summary>
        /// Index of the track last started; -1 means none yet, so the first random pick is never
        /// redrawn.
        /// </summary>
        private int musicIndex = -1;
        private bool musicEnable;
        /// <summary>
        /// Zero while background music is switched off, so fades and volume updates then target
        /// silence.
        /// </summary>
        private float MusicVolume
        {
            get
            {
                if (!SettingManager.Ins.BGMusic)
                {
                    return 0;
                }
                return musicVolume * SettingManager.Ins.Volume;
            }
        }
        private float SoundVolume
        {
            get { return soundVolume * SettingManager.Ins.Volume; }
        }

        void Awake()
        {
            Ins = this;
        }

        // Use this for initialization
        void Start()
        {
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            // Overwrites any inspector-assigned players: index 0 plays sounds and index 1 plays
            // music, so the object needs at least two AudioSource components.
            players = GetComponents<AudioSource>();
            soundPlayer = players[0];
            musicPlayer = players[1];
            soundPlayer.volume = SoundVolume;
            // Music starts silent so that FadeIn can ramp it up to MusicVolume.
            musicPlayer.volume = 0;
            // The seed is the current minute, a value from 0 to 59.
            Random.InitState(System.DateTime.Now.Minute);
            PlayRandom();
            StartCoroutine(FadeIn());
        }

        void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Unity audio properties must be set on the main thread, and this event may be raised
            // from another one.
            if (args.PropertyName == "VolumeId")
            {
                Utils.Misc.RunInMainThread(() =>
                {
                    soundPlayer.volume = SoundVolume;
                    // A faded-out or fading player keeps its volume, so a volume change does not
                    // bring back music that is meant to be silent.
                    if (musicEnable)
                    {
                        musicPlayer.volume = MusicVolume;
                    }
                });
            }
            else if (args.PropertyName == "BgMusicId")
            {
                Utils.Misc.RunInMainThread(() =>
                {
                    musicPlayer.volume = MusicVolume;
                });
            }
        }

        public void PlaySound(int index)
        {
            if (soundPlayer == null)
            {
                return;
            }
            // Stopping first lets a new sound cut off the previous one instead of being ignored.
            if (soundPlayer.isPlaying)
            {
                soundPlayer.Stop();
            }
            soundPlayer.clip = sounds[index];
            // Starts the clip after a 0.03 second delay.
            soundPlayer.PlayDelayed(0.03f);
        }

        void PlayRandom()
        {
            int i;
            // Redraws while the pick repeats the last track, unless there is only one track; for
            // example, with 3 tracks and last index 1, a draw of 1 is rolled again.
            do
            {
                i = Random.Range(0, musics.Length);
            } while(i == musicIndex && musics.Length > 1);
            musicIndex = i;
            PlayMusic(musicIndex);
        }

        void PlayMusic(int index)
        {
            musicPlayer.clip = musics[index];
            musicPlayer.Play();
        }

        IEnumerator FadeOut()
        {
            musicEnable = false;
            // The step is capped at 0.001 per frame; with musicVolume 0.5 and Volume 1 the step is
            // min(0.0025, 0.001) = 0.001, so a full fade takes 500 frames.
            float step = Mathf.Min(MusicVolume / 200, 0.001f);
            while (musicPlayer.volume > 0)
            {
                musicPlayer.volume = Mathf.Max(musicPlayer.volume - step, 0);
                yield return null;
            }
            // Pausing keeps the clip position, so the next FadeIn's Play resumes the same track.
            musicPlayer.Pause();
        }

        IEnumerator FadeIn()
        {
            musicEnable = true;
            musicPlayer.Play();
            var step = Mathf.Min(MusicVolume / 200, 0.001f);
            while (musicPlayer.volume < MusicVolume)
            {
                musicPlayer.volume = Mathf.Min(musicPlayer.volume + step, MusicVolume);
                yield return null;
            }
        }

        public void MusicFadeOut()
        {
            // Stopping any running fade first keeps a fade-in and a fade-out from fighting over
            // the volume.
            StopAllCoroutines();
            StartCoroutine(FadeOut());
        }

        public void MusicFadeIn()
        {
            StopAllCoroutines();
            StartCoroutine(FadeIn());
        }

        public void FireEvent(SoundEvent e)
        {
            // Each event maps to a fixed slot in sounds, so sounds needs at least four clips; any
            // other value plays nothing.
            switch (e)
            {
                case SoundEvent.TabSelect:
                    PlaySound(0);
                    break;
                case SoundEvent.PageSelect:
                    PlaySound(1);
                    break;
                case SoundEvent.ItemHover:
                    PlaySound(2);
                    break;
                case SoundEvent.ItemSelect:
                    PlaySound(3);
                    break;
            }
        }

        void Update()
        {
            if (!Engine.Ins.IsRunning)
            {
                if (!musicEnable)
                {
                    // StartCoroutine runs FadeIn up to its first yield, so musicEnable flips at
                    // once and the fade is not restarted on the next frame.
                    this.MusicFadeIn();
                }
            }
            else
            {
                if (musicEnable)
                {
                    this.MusicFadeOut();
                }
            }
            // A track that ended on its own is replaced; a track paused by FadeOut is not, because
            // musicEnable is false then.
            if(musicEnable && !musicPlayer.isPlaying)
            {
                PlayRandom();
            }
        }
    }
}
