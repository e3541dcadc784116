/*
 * Singleton audio manager built on ExSound cues. LoadContent sets up the sound engine from three
 * files under Sounds and fills the BGM and other-BGM lists with empty slots. It then registers the
 * messenger handlers and an Update task that keeps m_CurTime at total game seconds. Messages drive
 * chapter music: intro start stops all BGM, intro end starts the normal track plus a muted
 * evolution track, evolving or map activation fades the evolution track in, and boss start swaps
 * in the boss track. Sound effects are looked up in SoundFXSource by enum value, and one overload
 * limits repeats per type using m_CurTime.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    public class SoundMan : ExSingleton<SoundMan>
    {
        // sound BGM
        public enum BGM_Type
        {
            BGM_NORMAL,   // main bgm
            BGM_EVOLUTION,
            BGM_BOSS
        }

        // sound type BGM
        public enum Other_BGM_Type
        {
            MENU_BGM,
            BOSS_KILLED_BGM,
            GAME_OVER_BGM
        }

        /// <summary>
        /// Three names per chapter in BGM_Type order, indexed as type + chapter * 3; chapter 1 with
        /// BGM_BOSS gives 2 + 3 = 5, "game_bgm_boss".
        /// </summary>
        private string[] BGMSource = new string[] { "trino_chapter1_main", "trino_chapter1_evolve", "game_bgm_boss",      // stage1
                                                    "trino_chapter3_main", "trino_chapter3_evolve", "game_bgm_boss",      // stage2
                                                    "trino_chapter2_begin", "trino_chapter2_evolve", "game_bgm_boss" };   // stage3
        /// <summary>
        /// Indexed by the Other_BGM_Type value, so the order must match that enum.
        /// </summary>
        private string[] OtherBGMSource = new string[] { "menu_BGM", "Boss3_killed", "End_BGM" };

        private const int MENU_BGM_INDEX = 9;
        private const int BOSS_DIE_BGM_INDEX = 10;
        private const int FINAL_BOSS_END_BGM_INDEX = 11;

        // sound fx
        public enum SoundFX_Type
        {
            CONVEX_POINT_ACTIVATED,
            PLAYER_EVOLUTION,
            EP_CREATED,
            EP_EATEN,
            ORANGE_EP_EATEN,
            CLOSE_MAP,
            MAP_ENLARGE,
            LOSE,
            PLAYER_DIE,
            CONVEX_POINT,
            SPARK,
            SHRINK,
            NO_POINT,
            POINT,
            GUIDE_SOUND,

            TRIANGLE_BOMB_BLOW,
            TRIANGLE_BOMB_A,
            TRIANGLE_BOMB_CALLOUT,


            MULTISHELL_BREAKSHELL,
            TRIANGLE_BREAKER_BREAKTRIANGLE,
            TRIANGLE_BREAKER_SPAWN,
            TRIANGLE_BREAKER_HITWALL,

            MENU_PRESS,
            MENU_LOCKED,
            MENU_HORIZONTAL,
            MENU_VERTICAL,

            CP_CREATED,
            CP_COLLECTED,

            BOSS_EAT_GIANT_EP,

            ITEM_GENERATED,

            LIFE_ITEM_COLLECTED,
            BOMB_ITEM_COLLECTED,

            MAP_ACTIVATED,
            RESULT_SCREEN_ENEMY,
            RESULT_SCREEN_COMPLETE,
            TIMES_UP,

            BOSS_JUMP_1,

            TRIANGLE_EATER,

            TRIANGLE_MAKER_MAKETRIANGLE,
            TRIANGLE_MAKER_TRIANGLEBROKEN
        }

        /// <summary>
        /// Indexed by the SoundFX_Type value: the enum and this array each hold 40 entries, matched
        /// by position, so adding to one requires adding at the same position in the other.
        /// </summary>
        private string[] SoundFXSource = new string[] { "activate_convex_point", "evolution", "evolution_create", "evolution_point", "orange_score_point",
                                                        "close_map", "map_enlarge", "lose", "die", "convex_point",
                                                        "spark", "shrink", "no_point", "point", "guide_sound",
                                                        "tri_bomb_blow", "tri_bomb_buttonA", "tri_bomb_callOut",
                                                        "multishell_breakshell", "trainglebreaker_breaktriangle", "trainglebreaker_spawn", "trianglebreaker_hitwall",
                                                        "menu_press", "menu_locked", "menu_LR", "menu_UD",                                                        
                                                        "CPball_create", "CPball_collect",
                                                        "Boss_eat_Giant_EP",
                                                        "item_generated",
                                                        "item_life_collected", "item_bomb_collected",
                                                        "Map_activate", "resultscreen_enemy", "resultscreen_completed", "timeup",
                                                        "bossjump",
                                                        "triangleeater",
                                                        "trianglemaker_maketriangle", "trainglemaker_breaktriangle"};


        /// <summary>
        /// One cue slot per name. A slot stays null until first played, and StopBGM resets it to
        /// null.
        /// </summary>
        private List<Cue> m_listBGM;
        private List<Cue> m_listOtherBGM;

        private ExTask.TASK m_Update;

        private float m_CurTime = 0;
        /// <summary>
        /// Last play time in game seconds per throttled effect type; 0 marks a type that has not
        /// played yet.
        /// </summary>
        private Dictionary<SoundFX_Type, float> m_mapTimeTrack = null;
        /// <summary>
        /// Compares and hashes effect types by their underlying integer value.
        /// </summary>
        public class SoundFX_TypeComparer : IEqualityComparer<SoundFX_Type>
        {
            public bool Equals(SoundFX_Type lhs, SoundFX_Type rhs)
            {
                return lhs == rhs;
            }

            public int GetHashCode(SoundFX_Type type)
            {
                return (int)type;
            }
        }

        public void LoadContent()
        {
            ExSingleton<ExSound>.Instance.Init(ExSingleton<ExContent>.Instance.RootDirectory + "\\Sounds\\garterio.xgs",
                                                ExSingleton<ExContent>.Instance.RootDirectory + "\\Sounds\\Wave Bank.xwb",
                                                ExSingleton<ExContent>.Instance.RootDirectory + "\\Sounds\\Sound Bank.xsb");


            m_listBGM = new List<Cue>();
            m_listOtherBGM = new List<Cue>();

            // Pre-filled with nulls so the index-based helpers can read and assign slots without
            // adding first.
            for (int i = 0; i < BGMSource.Length; ++i)
            {
                Cue tmp = null;
                m_listBGM.Add(tmp);
            }

            for(int i = 0; i < OtherBGMSource.Length; ++i)
            {
                Cue tmp = null;
                m_listOtherBGM.Add(tmp);
            }

            RegisterFuncs();

            m_mapTimeTrack = new Dictionary<SoundFX_Type, float>(new SoundFX_TypeComparer());    // cool interval

            m_Update = new ExTask.TASK(Update);
            // The task calls Update, which returns Continue every frame and so keeps m_CurTime
            // current for the throttled PlaySoundFX.
            ExSingleton<ExTask>.Instance.Register(m_Update);
        }

        private void RegisterFuncs()
        {
            ExSingleton<ExMessenger>.Instance.Register<int>("MSG_CHAPTER_INTRO_START", OnChapterIntroStart);
            ExSingleton<ExMessenger>.Instance.Register<int>("MSG_CHAPTER_INTRO_END", OnChapterIntroEnd);
            ExSingleton<ExMessenger>.Instance.Register<int>("MSG_CHAPTER_OUTRO_START", OnChapterOutroStart);
            ExSingleton<ExMessenger>.Instance.Register("MSG_LEVEL_CLEAR", OnLevelClear);
            ExSingleton<ExMessenger>.Instance.Register("MSG_BOSS_START", OnBossStart);
            ExSingleton<ExMessenger>.Instance.Register("MSG_BOSS_END", OnBossEnd);
            ExSingleton<ExMessenger>.Instance.Register<int>("MSG_USER_EVOLVED", OnUserEvolved);
            ExSingleton<ExMessenger>.Instance.Register("MSG_MAP_ACTIVATED", OnMapActivated);
        }

        private void OnChapterIntroStart(int chpater)
        {
            // Stops the playing cues but leaves them in their slots; PlayBGM later replaces any
            // stopped cue with a new one.
            StopAllBGM();
        }

        private void OnChapterIntroEnd(int chpater)
        {
            // Both tracks start at the same moment. The evolution track is silenced through
            // VolumeVar until OnUserEvolved or OnMapActivated fades it in over 2 seconds.
            PlayBGM(BGM_Type.BGM_NORMAL, chpater);
            PlayBGM(BGM_Type.BGM_EVOLUTION, chpater);
            MuteBGM(BGM_Type.BGM_EVOLUTION, chpater, true);
        }

        private void OnChapterOutroStart(int chpater)
        {
            // Fades every non-null chapter cue out over 3 seconds; other BGM is not affected.
            FadeAllBGM(3, false);
        }

        private void OnLevelClear()
        {
            // Fades only the evolution track out, over 15 seconds.
            FadeBGM(BGM_Type.BGM_EVOLUTION, ExSingleton<LevelMan>.Instance.CurrentChapter, 15, false);
        }

        private void OnBossStart()
        {
            // The boss track starts muted and then fades in over 2 seconds, while the normal and
            // evolution tracks are stopped at once and their slots cleared.
            PlayBGM(BGM_Type.BGM_BOSS, ExSingleton<LevelMan>.Instance.CurrentChapter);
            MuteBGM(BGM_Type.BGM_BOSS, ExSingleton<LevelMan>.Instance.CurrentChapter, true);
            FadeBGM(BGM_Type.BGM_BOSS, ExSingleton<LevelMan>.Instance.CurrentChapter, 2, true);

            StopBGM(BGM_Type.BGM_EVOLUTION, ExSingleton<LevelMan>.Instance.CurrentChapter);
            StopBGM(BGM_Type.BGM_NORMAL, ExSingleton<LevelMan>.Instance.CurrentChapter);
        }

        private void OnBossEnd()
        {
            StopBGM(BGM_Type.BGM_BOSS, ExSingleton<LevelMan>.Instance.CurrentChapter);
        }

        private void OnUserEvolved(int pointMax)
        {
            FadeBGM(BGM_Type.BGM_EVOLUTION, ExSingleton<LevelMan>.Instance.CurrentChapter, 2, true);
        }

        private void OnMapActivated()
        {
            FadeBGM(BGM_Type.BGM_EVOLUTION, ExSingleton<LevelMan>.Instance.CurrentChapter, 2, true);
        }

        // sound fx
        public void PlaySoundFX(SoundFX_Type type)
        {
            ExSingleton<ExSound>.Instance.PlayCue(SoundFXSource[(int)type]);
        }

        public void PlaySoundFX(SoundFX_Type type, float interval)
        {
            float time = 0;
            // The first call for a type records 0, so the check below lets it play.
            if (!m_mapTimeTrack.TryGetValue(type, out time))
            {
                m_mapTimeTrack.Add(type, time);
            }

            // Worked case with interval 0.5: last play at 10.0 and now 10.3 gives 0.3, skipped; at
            // 10.6 it gives 0.6, so the effect plays and 10.6 is stored.
            if (time == 0 || m_CurTime - time > interval)
            {
                m_mapTimeTrack[type] = m_CurTime;
                ExSingleton<ExSound>.Instance.PlayCue(SoundFXSource[(int)type]);
            }   
        }

        public void PlaySoundFX(SoundFX_Type type, string variableName, float value)
        {
            // A new cue is fetched each call, so the variable is set on that cue alone before it
            // plays.
            Cue c = ExSingleton<ExSound>.Instance.GetCue(SoundFXSource[(int)type]);
            ExSingleton<ExSound>.Instance.SetVariable(c, variableName, value);
            c.Play();
        }       

        // sound bgm
        public void PlayOtherBGM(Other_BGM_Type type)
        {
            int idx = (int)type;
            // A List indexer cannot be passed by ref, so the slot is copied out, updated through
            // the ref helper, then stored back.
            Cue snd = m_listOtherBGM[idx];
            PlayBGM(ref snd, OtherBGMSource[idx]);
            m_listOtherBGM[idx] = snd;
        }

        public void FadeOtherBGM(Other_BGM_Type type, float time, bool fadeIn)
        {
            int idx = (int)type;
            Cue snd = m_listOtherBGM[idx];
            FadeBGM(ref snd, time, fadeIn);
            m_listOtherBGM[idx] = snd;
        }

        public void StopOtherBGM(Other_BGM_Type type)
        {
            int idx = (int)type;
            Cue snd = m_listOtherBGM[idx];
            StopBGM(ref snd);
            m_listOtherBGM[idx] = snd;
        }

        public void FadeBGM(BGM_Type type, int chapter, float time, bool fadeIn)
        {
            // Same slot index as PlayBGM: type + chapter * 3.
            int idx = (int)type + chapter * 3;
            Cue snd = m_listBGM[idx];
            FadeBGM(ref snd, time, fadeIn);
            m_listBGM[idx] = snd;
        }

        // mute means that volume become 0
        public void MuteOtherBGM(Other_BGM_Type type, bool isMute)
        {
            int idx = (int)type;
            Cue snd = m_listOtherBGM[idx];
            MuteBGM(ref snd, isMute);
            m_listOtherBGM[idx] = snd;
        }
        
        public void StopAllBGM()
        {
            foreach (Cue item in m_listBGM)
            {
                if (item != null)
                    item.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
            }
        }

        public void FadeAllBGM(float time, bool fadeIn)
        {
            foreach (Cue item in m_listBGM)
            {
                if (item != null)
                {
                    ExSingleton<ExSound>.Instance.FadingVariable(item, "VolumeVar", 0, 100, time, fadeIn);
                }
            }
        }

        public void PauseAllBGM()
        {
            foreach(Cue item in m_listBGM)
            {
                if(item != null)
                    item.Pause();
            }
        }

        public void ResumeAllBGM()
        {
            foreach (Cue item in m_listBGM)
            {
                // Only cues that are actually paused are resumed.
                if (item != null && item.IsPaused)
                    item.Resume();
            }
        }

        // interval for specific sound
        public ExTask.ReturnType Update(GameTime time)
        {
            // Total game time in seconds, compared with the times stored in m_mapTimeTrack.
            m_CurTime = (float)(time.TotalGameTime.TotalSeconds);
            return ExTask.ReturnType.Continue;
        }

        // private method
        private void PlayBGM(BGM_Type type, int chapter)
        {
            int idx = (int)type + chapter * 3;
            Cue snd = m_listBGM[idx];
            PlayBGM(ref snd, BGMSource[idx]);
            m_listBGM[idx] = snd;
        }

        // premium method
        private void PlayBGM(ref Cue snd, string name)
        {
            // A null slot, or a cue that is stopping, stopped or disposed, gets a new cue from the
            // sound bank; an existing cue is only restarted if not already playing.
            if (snd == null || snd.IsDisposed || snd.IsStopped || snd.IsStopping)
            {
                snd = ExSingleton<ExSound>.Instance.GetCue(name);
                snd.Play();
            }
            else
            {
                // An existing cue that is live but not playing, such as a prepared or paused one,
                // is played again instead of being replaced.
                if(!snd.IsPlaying)
                    snd.Play();
            }
        }

        private void MuteBGM(BGM_Type type, int chapter, bool isMute)
        {
            int idx = (int)type + chapter * 3;
            Cue snd = m_listBGM[idx];
            MuteBGM(ref snd, isMute);
            m_listBGM[idx] = snd;
        }

        private void MuteBGM(ref Cue snd, bool isMute)
        {
            // Mute sets VolumeVar to 0, and unmute sets it to 100, the same range FadingVariable
            // fades across.
            if (isMute)
                ExSingleton<ExSound>.Instance.SetVariable(snd, "VolumeVar", 0);
            else
                ExSingleton<ExSound>.Instance.SetVariable(snd, "VolumeVar", 100);
        }

        private void FadeBGM(ref Cue snd, float time, bool fadeIn)
        {
            // A slot that was never played or was cleared by StopBGM is skipped.
            if (snd != null)
                ExSingleton<ExSound>.Instance.FadingVariable(snd, "VolumeVar", 0, 100, time, fadeIn);
        }

        private void StopBGM(BGM_Type type, int chapter)
        {
            int idx = (int)type + chapter * 3;
            Cue snd = m_listBGM[idx];
            StopBGM(ref snd);
            m_listBGM[idx] = snd;
        }

        // premium method
        private void StopBGM(ref Cue snd)
        {
            if (snd != null)
            {
                snd.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                // Clearing the slot makes the next PlayBGM fetch a fresh cue.
                snd = null;
            }
        }

        private void PauseSound(Cue snd)
        {
            // Pauses only a cue that is currently playing.
            if (snd != null && snd.IsPlaying)
            {
                snd.Pause();
            }
        }

        private void PauseSound(BGM_Type type, int chapter)
        {
            int idx = (int)type + chapter * 3;
            Cue snd = m_listBGM[idx];
            PauseSound(snd);
            m_listBGM[idx] = snd;
        }

        private void ResumeSound(Cue snd)
        {
            if (snd != null && snd.IsPaused)
            {
                snd.Resume();
            }
        }

        private void ResumeSound(BGM_Type type, int chapter)
        {
            int idx = (int)type + chapter * 3;
            Cue snd = m_listBGM[idx];
            ResumeSound(snd);
            m_listBGM[idx] = snd;
        }
    }
}
