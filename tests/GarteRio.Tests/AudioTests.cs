/*
 * Sends ExMessenger messages to SoundMan and reads SoundMan's private list of background cues by
 * reflection to check which cues play, pause and resume. ChapterMusic loads SoundMan once and
 * caches that list in a static field, and both tests use the same list. A cue left playing by one
 * test is still playing when the other test starts, so these tests rely on running one at a time.
 */
using System.Collections.Generic;
using System.Reflection;
using ExEngine;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace GarteRio.Tests
{
    // SoundMan's music following the game's messages, on the XACT stand-in.
    [Collection("ExContent")]
    public class AudioTests
    {
        /// <summary>
        /// Holds the reference to SoundMan's own m_listBGM list, not a copy, so its cues are the
        /// live ones that SoundMan starts and stops.
        /// </summary>
        private static List<Cue> s_ChapterMusic;

        // SoundMan loads once per run: its message handlers last for the process.
        private static List<Cue> ChapterMusic()
        {
            if (s_ChapterMusic == null)
            {
                ExContent.Instance.Initialize(new ExGame());
                SoundMan.Instance.LoadContent();
                // The field is looked up by name, so if m_listBGM is renamed, GetField returns
                // null and this line throws.
                s_ChapterMusic = (List<Cue>)typeof(SoundMan).GetField("m_listBGM", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SoundMan.Instance);
            }
            return s_ChapterMusic;
        }

        [Fact]
        public void ChapterIntroStartsChapterMusicAndNextIntroStopsIt()
        {
            List<Cue> music = ChapterMusic();

            // Ending chapter 1's intro is expected to start the cues at indexes 3 and 4, with the
            // second one's VolumeVar at 0.
            ExMessenger.Instance.Send<int>("MSG_CHAPTER_INTRO_END", 1);
            Cue main = music[3];
            Cue evolve = music[4];
            Assert.True(main.IsPlaying);
            Assert.True(evolve.IsPlaying);
            Assert.Equal(0f, ExSound.Instance.GetVariable(evolve, "VolumeVar"));

            // Starting the next chapter's intro must stop both cues that chapter 1 started.
            ExMessenger.Instance.Send<int>("MSG_CHAPTER_INTRO_START", 2);
            Assert.False(main.IsPlaying);
            Assert.False(evolve.IsPlaying);
        }

        [Fact]
        public void PausedMusicResumes()
        {
            List<Cue> music = ChapterMusic();
            // Ending chapter 0's intro starts music[0], which the pause and resume below then act
            // on.
            ExMessenger.Instance.Send<int>("MSG_CHAPTER_INTRO_END", 0);

            SoundMan.Instance.PauseAllBGM();
            Assert.True(music[0].IsPaused);
            SoundMan.Instance.ResumeAllBGM();
            Assert.False(music[0].IsPaused);
            // After the resume, the cue must be playing again, not merely unpaused.
            Assert.True(music[0].IsPlaying);
        }
    }
}
