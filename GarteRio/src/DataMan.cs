/*
 * Keeps the game's persistent data in one singleton: per-player level progress, chapter high
 * scores on the Steam leaderboards, and the audio, screen and control options in an XML file next
 * to the executable. LoadData must run before SaveData, because loading reads the local player
 * name into Config.LOCAL_PLAYER_NAME and seeds that player's level entry, and saving reads that
 * entry back. Score loading runs on a worker thread, and the leaderboard callbacks count finished
 * requests, so callers poll IsComplete to learn when an asynchronous load or save has ended.
 * Changing the control option rewires keyboard handlers in ExInput and announces the change
 * through ExMessenger.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using ExEngine;
using SteamWrapper;
using System.Threading;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace GarteRio
{
    class DataMan : ExSingleton<DataMan>
    {
        const string LEVEL_FILE_NAME = "LEVEL_CLEARED.dat";
        const string OPTIONS_FILE_NAME = "OPTIONS.xml";
        const string OPTIONS_ROOT = "OPTIONS";
        const string OPTIONS_SOUND_BG = "SOUND_BG";
        const string OPTIONS_SOUND_FX = "SOUND_FX";
        const string OPTIONS_WINDOW_WIDTH = "WINDOW_WIDTH";
        const string OPTIONS_WINDOW_HEIGHT = "WINDOW_HEIGHT";
        const string OPTIONS_FULL_SCREEN = "FULL_SCREEN";
        const string OPTIONS_CONTROL = "CONTROL";

        /// <summary>
        /// Set to true by the load and save paths and by the leaderboard callbacks when their work
        /// ends or the user declines a retry; nothing in this class sets it back to false.
        /// </summary>
        bool m_Complete;

        public bool IsComplete
        {
            get { return m_Complete; }
        }

        /// <summary>
        /// Maps a player name to the highest level key that player has cleared; the constructor
        /// creates it, so it is never null.
        /// </summary>
        Dictionary<string, int> m_LevelData;

        /// <summary>
        /// Returns the stored key for the name, or adds the name with 0 and returns 0, so later
        /// lookups and indexer writes for that name find an entry.
        /// </summary>
        public int GetLevelKeyCleared(string name)
        {
            int levelKey = 0;
            if (m_LevelData.TryGetValue(name, out levelKey))
            {
                return m_LevelData[name];
            }
            m_LevelData.Add(name, 0);
            return 0;
        }

        /// <summary>
        /// Raises the signed-in player's key only when the new key is higher: with 2 stored,
        /// CheckLevelKey(3) stores 3 and returns true, while CheckLevelKey(2) or (1) leaves 2 and
        /// returns false.
        /// </summary>
        public bool CheckLevelKey(int levelKey)
        {
            String name = User.GetSignedInGamerTag();
            int keyIndex = GetLevelKeyCleared(name);
            if (keyIndex < levelKey)
            {
                m_LevelData[name] = levelKey;

                return true;
            }
            return false;
        }


        #region SAVE & LOAD

        public void SaveData()
        {
            SaveLevelData();
            SaveScoreData();
        }

        /// <summary>
        /// Reads the entry for Config.LOCAL_PLAYER_NAME with the indexer, which throws if
        /// LoadLevelData has not added that name yet.
        /// </summary>
        private void SaveLevelData()
        {
            int keyIndex = m_LevelData[Config.LOCAL_PLAYER_NAME];
            SteamWrapper.TrinoSteamWrapper.saveLevelData(LEVEL_FILE_NAME, keyIndex);
            m_Complete = true;
        }

        /// <summary>
        /// The count is reset before the uploads so OnLeaderboardUpload counts this save's results
        /// from zero.
        /// </summary>
        private void SaveScoreData()
        {
            m_ScoreSaveCount = 0;
            m_Complete = true;
            SteamWrapper.TrinoSteamWrapper.updateLeaderboard((int)Config.Leaderboard.CHAPTER1, ScoreData.Instance.GetLocalHiScore(ScoreData.Type.Chapter1));
            SteamWrapper.TrinoSteamWrapper.updateLeaderboard((int)Config.Leaderboard.CHAPTER2, ScoreData.Instance.GetLocalHiScore(ScoreData.Type.Chapter2));
            SteamWrapper.TrinoSteamWrapper.updateLeaderboard((int)Config.Leaderboard.CHAPTER3, ScoreData.Instance.GetLocalHiScore(ScoreData.Type.Chapter3));
            // The total board gets the sum of the three chapter high scores, for example 100 + 200
            // + 300 uploads 600.
            SteamWrapper.TrinoSteamWrapper.updateLeaderboard((int)Config.Leaderboard.TOTAL, 
                ScoreData.Instance.GetLocalHiScore(ScoreData.Type.Chapter1)
                + ScoreData.Instance.GetLocalHiScore(ScoreData.Type.Chapter2)
                + ScoreData.Instance.GetLocalHiScore(ScoreData.Type.Chapter3));
        }

        public void LoadData()
        {
            LoadLevelData();
            LoadScoreData();            
        }

        private void LoadLevelData()
        {
            // The player name is read first because it becomes the dictionary key here and in
            // SaveLevelData.
            Config.LOCAL_PLAYER_NAME = TrinoSteamWrapper.getPlayerName();
            // The entry is added with 0 and then overwritten with the value stored in
            // LEVEL_FILE_NAME.
            m_LevelData.Add(Config.LOCAL_PLAYER_NAME, 0);
            m_LevelData[Config.LOCAL_PLAYER_NAME] = TrinoSteamWrapper.loadLevelData(LEVEL_FILE_NAME);
        }

        /// <summary>
        /// Runs on the worker thread started by LoadScoreData; each synchronous leaderboard call
        /// blocks until its entry returns, so the four boards are read one after another and
        /// m_Complete is set only after the last.
        /// </summary>
        private void loadScoreData()
        {
            LeaderboardEntry entryCH1 = TrinoSteamWrapper.getLeaderboardUserSync((int)Config.Leaderboard.CHAPTER1);
            ScoreData.Instance.SetLocalHiScore(Config.LOCAL_PLAYER_NAME,
                ScoreData.Type.Chapter1, entryCH1.score);

            LeaderboardEntry entryCH2 = TrinoSteamWrapper.getLeaderboardUserSync((int)Config.Leaderboard.CHAPTER2);
            ScoreData.Instance.SetLocalHiScore(Config.LOCAL_PLAYER_NAME,
                ScoreData.Type.Chapter2, entryCH2.score);

            LeaderboardEntry entryCH3 = TrinoSteamWrapper.getLeaderboardUserSync((int)Config.Leaderboard.CHAPTER3);
            ScoreData.Instance.SetLocalHiScore(Config.LOCAL_PLAYER_NAME,
                ScoreData.Type.Chapter3, entryCH3.score);

            LeaderboardEntry entryTotal = TrinoSteamWrapper.getLeaderboardUserSync((int)Config.Leaderboard.TOTAL);
            ScoreData.Instance.SetLocalHiScore(Config.LOCAL_PLAYER_NAME,
                ScoreData.Type.GameTotal, entryTotal.score);

            m_Complete = true;
        }

        /// <summary>
        /// Counts score-load results reported to OnLeaderboardScore; LoadScoreData resets it before
        /// starting the thread.
        /// </summary>
        int m_ScoreLoadCount;

        private void LoadScoreData()
        {
            m_ScoreLoadCount = 0;
            // The leaderboard reads block, so they run on their own thread and the caller returns
            // at once and waits on IsComplete.
            Thread thread = new Thread(this.loadScoreData);
            thread.Start();
        }

        #endregion

        /// <summary>
        /// Both volumes default to full (1.0) and keep that value when the options file is absent
        /// or lacks the element.
        /// </summary>
        float m_volumeBG = 1.0f;
        public float VolumeBG
        {
            get { return m_volumeBG; }
            set { m_volumeBG = value; }
        }

        float m_volumeFX = 1.0f;
        public float VolumeFX
        {
            get { return m_volumeFX; }
            set { m_volumeFX = value; }
        }

        /// <summary>
        /// Any exception, such as a missing file on first run, is caught, so the defaults stay in
        /// place.
        /// </summary>
        public void LoadOptions()
        {
            try
            {
                string path = Application.StartupPath + "\\" + OPTIONS_FILE_NAME;
                XmlReader xmlReader = XmlReader.Create(path);

                if (xmlReader.Read())
                {
                    xmlReader.MoveToContent();

                    // Only a document whose root element is OPTIONS is read; other roots leave all
                    // options unchanged.
                    if (xmlReader.Name == OPTIONS_ROOT)
                    {
                        while (xmlReader.Read())
                        {
                            if (xmlReader.Name == OPTIONS_SOUND_BG)
                            {
                                m_volumeBG = xmlReader.ReadElementContentAsFloat();
                            }
                            else if (xmlReader.Name == OPTIONS_SOUND_FX)
                            {
                                m_volumeFX = xmlReader.ReadElementContentAsFloat();
                            }
                            else if (xmlReader.Name == OPTIONS_FULL_SCREEN)
                            {
                                // These go through the public properties so the ControlConfig
                                // setter rewires input handlers for the loaded option.
                                DataMan.Instance.IsFullScreen = xmlReader.ReadElementContentAsBoolean();
                            }
                            else if (xmlReader.Name == OPTIONS_CONTROL)
                            {
                                DataMan.Instance.ControlConfig = (ControlOption)xmlReader.ReadElementContentAsInt();
                            }
                        }
                    }
                }
                xmlReader.Close();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Writes one element per option under OPTIONS; any failure is caught and the file is left
        /// as the writer left it.
        /// </summary>
        public void SaveOptions()
        {
            try
            {
                string path = Application.StartupPath + "\\" + OPTIONS_FILE_NAME;

                XmlWriterSettings xmlData = new XmlWriterSettings();

                xmlData.Indent = true;
                XmlWriter xmlWriter = XmlWriter.Create(path, xmlData);

                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement(OPTIONS_ROOT);

                // XmlConvert writes the floats in the culture-invariant form that
                // ReadElementContentAsFloat parses back.
                xmlWriter.WriteElementString(OPTIONS_SOUND_BG, XmlConvert.ToString(m_volumeBG));
                xmlWriter.WriteElementString(OPTIONS_SOUND_FX, XmlConvert.ToString(m_volumeFX));
                // Full screen is stored as "1" or "0", which ReadElementContentAsBoolean accepts
                // as XML booleans.
                xmlWriter.WriteElementString(OPTIONS_FULL_SCREEN, m_fullScreen ? "1" : "0");
                // The control option is stored as its integer value, matching the cast back to
                // ControlOption in LoadOptions.
                xmlWriter.WriteElementString(OPTIONS_CONTROL, ((int)controlConfig).ToString());

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                xmlWriter.Close();
            }
            catch (System.Exception)
            {
            }
        }

        bool m_fullScreen = false;
        public bool IsFullScreen
        {
            get { return m_fullScreen; }
            set { m_fullScreen = value; }
        }

        public enum ControlOption : int
        {
            GamePad = 0,
            Keyboard = 1,
            Mouse = 2
        };

        ControlOption controlConfig = ControlOption.GamePad;

        /// <summary>
        /// Setting the current value again returns early, so no handler is registered twice and no
        /// message is sent.
        /// </summary>
        public ControlOption ControlConfig
        {
            get 
            { 
                return controlConfig; 
            }
            set
            {
                if (controlConfig == value)
                    return;
                // Old handlers are removed before new ones are added, because both keyboard and
                // mouse modes bind Space: going from Keyboard to Mouse drops Space/left and
                // S/right, then binds Space to the right-trigger handler.
                switch (controlConfig)
                {
                    case ControlOption.Keyboard :
                        ExInput.Instance.UnRegister(Keys.Space, ExInput.HandlerType.Down, OnLeftShiftKeyDown);
                        ExInput.Instance.UnRegister(Keys.S, ExInput.HandlerType.Down, OnRightShiftKeyDown);
                        break;
                    case ControlOption.Mouse:
                        ExInput.Instance.UnRegister(Keys.Space, ExInput.HandlerType.Down, OnRightShiftKeyDown);
                        break;
                    case ControlOption.GamePad:
                        break;
                }

                switch (value)
                {
                    case ControlOption.Keyboard:
                        ExInput.Instance.Register(Keys.Space, ExInput.HandlerType.Down, OnLeftShiftKeyDown);
                        ExInput.Instance.Register(Keys.S, ExInput.HandlerType.Down, OnRightShiftKeyDown);
                        break;
                    case ControlOption.Mouse:
                        ExInput.Instance.Register(Keys.Space, ExInput.HandlerType.Down, OnRightShiftKeyDown);
                        break;
                    case ControlOption.GamePad:
                        break;
                }

                controlConfig = value;
                // Sent only after the field changes, so listeners reading ControlConfig see the
                // new option.
                ExMessenger.Instance.Send("MSG_UPDATE_CONTROL_OPTION");
            }
        }

        /// <summary>
        /// Turns a key press into the messenger message for a right trigger going down on pad one,
        /// so listeners for that message respond as they would to the trigger.
        /// </summary>
        void OnRightShiftKeyDown()
        {
            ExMessenger.Instance.Send("PAD_INPUT_One_Down_False_False_RightTrigger");
        }

        void OnLeftShiftKeyDown()
        {
            ExMessenger.Instance.Send("PAD_INPUT_One_Down_False_False_LeftTrigger");
        }

        public DataMan ()
        {
            m_LevelData = new Dictionary<string, int>();
        }

        #region Leaderboard Handler
        /// <summary>
        /// Returns true to ask the caller to retry the lookup when the user answers Yes; on No it
        /// marks the work complete so pollers stop waiting, and on success it returns false.
        /// </summary>
        public bool OnLeaderboardFind(string leaderboard, bool success)
        {
            if (!success)
            {
                string error = string.Format("{0} Leaderboard is not found!\r\nDo you want to try it again?", leaderboard);
                if (DialogResult.Yes == MessageBox.Show(error, "Error", MessageBoxButtons.YesNo))
                {
                    return true;
                }
                m_Complete = true;
            }
            return false;
        }

        /// <summary>
        /// Counts every result, failed or not, and completes the load once Game.MAX_CHAPTER results
        /// have arrived.
        /// </summary>
        public void OnLeaderboardScore(string leaderboard, bool success, string name, int score, int rank, int maxCount)
        {
            if (!success)
            {
                string error = string.Format("Load {0} Score failed.\r\nDo you want to try it again?", leaderboard);
                MessageBox.Show(error, "Error", MessageBoxButtons.YesNo);
            }
            m_ScoreLoadCount ++;
            if (m_ScoreLoadCount == Game.MAX_CHAPTER)
            {
                m_Complete = true;
            }
        }

        int m_ScoreSaveCount;

        /// <summary>
        /// Returns true to request a retry of a failed upload when the user answers Yes, without
        /// counting it; otherwise the result is counted and the save completes when the count
        /// reaches Game.MAX_CHAPTER.
        /// </summary>
        public bool OnLeaderboardUpload(string leaderboard, bool success)
        {
            if (!success)
            {
                string error = string.Format("{0} Score is not saved.\r\nDo you want to try it again?", leaderboard);
                if (DialogResult.Yes == MessageBox.Show(error, "Error", MessageBoxButtons.YesNo))
                {
                    return true;
                }
            }
            m_ScoreSaveCount++;
            if (m_ScoreSaveCount == Game.MAX_CHAPTER)
            {
                m_Complete = true;
            }
            return false;            
        }

        #endregion

    }
}
