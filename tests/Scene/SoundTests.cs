/*
 * Waits for menu music at volume 0.4, then plays a ROM with a tone until the host's audio data
 * holds a non-zero sample. The volume setting must reach the speaker, and the music must fade to
 * silence during play and return at 0.2 on pause. Every SoundEvent is then fired and must start
 * its own clip.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Nes3D.Tests
{
    public class SoundTests : SceneTest
    {
        [Fact]
        public void GameSamplesReachTheSpeakerMusicFadesAroundTheGameAndEventsPlayTheirClips()
        {
            Start();
            var music = s.AudioManager.musicPlayer;
            TestScene.Until(() => music.volume == 0.4f);
            Play(new TestRom().Init().Tile(5, 5, 1).Tone(0x100).Enable().Forever().Build());
            TestScene.Until(() => Host.AudioData.Any(v => v != 0));
            SettingManager.Ins.Volume = 0.5f;
            Assert.Equal(0.5f, s.Speaker.GetComponent<AudioSource>().volume);
            TestScene.Until(() => music.volume == 0 && !music.isPlaying);
            s.Emulator.Pause();
            TestScene.Until(() => music.volume == 0.2f && music.isPlaying);

            foreach (SoundEvent e in Enum.GetValues(typeof(SoundEvent)))
            {
                // Stopping first means isPlaying afterwards can only come from this event.
                s.AudioManager.soundPlayer.Stop();
                s.AudioManager.FireEvent(e);
                // Clips are indexed by the event's integer value.
                Assert.Same(s.AudioManager.sounds[(int)e], s.AudioManager.soundPlayer.clip);
                Assert.True(s.AudioManager.soundPlayer.isPlaying);
            }
        }
    }
}
