/*
 * A singleton that keeps the session's score totals per source, per-player local best scores for
 * each chapter and the game total, and global high-score tables filled from outside. AddScoreStat
 * accumulates points and hit counts per source until ResetScoreStat. UpdateHiScore writes the
 * current chapter's score into the signed-in player's local record and, on a new best, recomputes
 * the game total. Local records are looked up or created by name, and reading a local score can
 * also create or overwrite a record.
 */
using System;
using System.Collections.Generic;
using ExEngine;
using Microsoft.Xna.Framework;

namespace GarteRio
{
    // 게임진행중 획득한 점수 관리.
    public class ScoreData : ExSingleton<ScoreData>
    {
        public struct UserRecord
        {
            public string m_Name;
            /// <summary>
            /// The dictionary is shared by reference: every copy of this struct points to the same
            /// dictionary, so writing through a copy updates the stored record.
            /// </summary>
            public Dictionary<Type, int> m_Score;

            public UserRecord(string name, Dictionary<Type, int> scoreList)
            {
                m_Name = name;
                m_Score = scoreList;
            }

            public int GetScore(Type type)
            {
                // The indexer throws if the type is missing, but records built by GetHiScoreList
                // hold a value for every Type.
                return m_Score[type];
            }
        }

        public struct TypeRecord
        {
            public string m_Name;
            public int m_Score;
            public int m_Rank;
        }

        // 점수 획득 소스
        public enum Source
        {
            Enemy_0,
            Enemy_1,
            Enemy_2,
            Enemy_3,
            Enemy_4,
            Enemy_5,
            Enemy_6,
            Enemy_7,
            Enemy_8,
            Enemy_9,
            Enemy_10,
            Enemy_11,
            Enemy_12,
            Enemy_13,
            Enemy_14,
            Enemy_15,
            Enemy_16,
            Enemy_17,
            Enemy_18,
            Enemy_19,
            Item,
            Combo,
            Time,
            MAX,
        }

        // 점수 종류
        public enum Type
        {
            Chapter1,   // 도시
            Chapter2,   // 하늘
            Chapter3,   // 바다
            GameTotal,  // 게임 토탈
            MAX,
        }

        /// <summary>
        /// Used by both stat dictionaries; two sources are equal only when their enum values match.
        /// </summary>
        public class SourceComparer : IEqualityComparer<Source>
        {
            public bool Equals(Source lhs, Source rhs) 
            {
                return lhs == rhs;
            }

            public int GetHashCode(Source type)
            {
                return (int)type; // 열거형에 부여된 숫자가 Hashcode가 됨.
            }
        }

        /// <summary>
        /// This is the local list's capacity. GetHiScoreList adds a record only while Count is
        /// below Capacity, and Capacity never grows from 1, so at most one local record exists.
        /// </summary>
        public const int MAX_LOCAL_SCORE_COUNT = 1;  // 시스템에 저장되는 계정별 스코어 카운트

        // 서버에서 받아온 하이스코어
        private Dictionary<Type, List<TypeRecord>> m_GlobalHiScore; 

        // 하이스코어 갱신 여부
        private List<bool> m_HiSocreUpdated;
      
        // 로컬 하이스코어
        private List<UserRecord> m_LocalHiScore;

        private Dictionary<Source, int> m_ScoreStat;
        private Dictionary<Source, int> m_CountStat;

        public ScoreData()
        {
            m_LocalHiScore = new List<UserRecord>(MAX_LOCAL_SCORE_COUNT);

            m_GlobalHiScore = new Dictionary<Type, List<TypeRecord>>((int)Type.MAX);
            for (int idx = 0; idx != (int)Type.MAX; ++idx )
            {
                // Every Type, including GameTotal, gets an empty list, so indexing m_GlobalHiScore
                // with any Type below MAX finds a key.
                m_GlobalHiScore.Add((Type)idx, new List<TypeRecord>(10)); 
            }

            m_ScoreStat = new Dictionary<Source, int>(new SourceComparer());
            m_CountStat = new Dictionary<Source, int>(new SourceComparer());

            // Indexed by chapter number, from 0 to Game.MAX_CHAPTER - 1.
            m_HiSocreUpdated = new List<bool>(Game.MAX_CHAPTER);
            for (int idx = 0; idx != Game.MAX_CHAPTER; ++idx )
            {
                m_HiSocreUpdated.Add(false);
            }
        }

        /// <summary>
        /// 로컬 하이스코어를 읽기 위한 함수
        /// </summary>
        public List<UserRecord> LocalScore
        {
            get { return m_LocalHiScore; }
        }

        // 스코어 즉시 액션
        public int GetScoreStat()
        {
            // Sums every source's points and returns 0 after ResetScoreStat.
            Dictionary<Source, int>.Enumerator iter = m_ScoreStat.GetEnumerator();
            int score = 0;
            while (iter.MoveNext()) {
                score += iter.Current.Value;
            }
            return score;
        }

        // 스코어 즉시 액션
        public int GetScoreStat(Source type)
        {
            int stat = 0;
            // TryGetValue leaves 0 for a source that has not scored yet.
            m_ScoreStat.TryGetValue(type, out stat);
            return stat;
        }

        // 카운트 즉시 액션
        public int GetCountStat(Source type)
        {
            int stat = 0;
            m_CountStat.TryGetValue(type, out stat);
            return stat;
        }

        // 해당 챕터의 하이스코어 갱신 정보.
        public bool GetHiScoreUpdated(int chapter)
        {
            return m_HiSocreUpdated[chapter];
        }

        public void ResetScoreStat()
        {
            m_ScoreStat.Clear();
            m_CountStat.Clear();
        }

        public void ResetScoreUpdated()
        {
            for (int idx = 0; idx != Game.MAX_CHAPTER; ++idx )
            {
                m_HiSocreUpdated[idx] = false;
            }
        }

        // 스코어 증가 처리.
        public void AddScoreStat(Source type, int score)
        {
            // Each call adds the points and counts one event. For example, Item scoring 10 and
            // then 5 gives a score stat of 15 and a count stat of 2.
            if (m_ScoreStat.ContainsKey(type))
            {
                m_ScoreStat[type] += score;
            }
            else
            {
                m_ScoreStat.Add(type, score);
            }

            if (m_CountStat.ContainsKey(type))
            {
                m_CountStat[type]++;
            }
            else
            {
                m_CountStat.Add(type, 1);
            }
        }

        /// <summary>
        /// 로컬 하이스코어 관련 처리.
        /// </summary>
        public bool SetLocalHiScore(string name, Type type, int score)
        {
            // Finding the record may create or overwrite one; see GetHiScoreList.
            int scoreListIndex = GetHiScoreList(m_LocalHiScore, name);
            Dictionary<Type, int> scoreList = m_LocalHiScore[scoreListIndex].m_Score;

            // Only a strictly higher score replaces the best; an equal score returns false and
            // sends no message.
            if (scoreList[type] < score)
            {
                scoreList[type] = score;

                ExSingleton<ExMessenger>.Instance.Send("MSG_UPDATE_SCOREBOARD");

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 글로별 하이스코어 관련 처리
        /// </summary>
        public void ResetGlobalHiScore(Type type)
        {
            m_GlobalHiScore[type].Clear();
        }

        public int SetGlobalHiScore(Type type, string name, int score, int rank)
        {
            var newRecord = new TypeRecord();
            newRecord.m_Name = name;
            newRecord.m_Score = score;
            newRecord.m_Rank = rank;

            // Records are appended in call order, and the returned count is the new table size.
            m_GlobalHiScore[type].Add(newRecord);

            return m_GlobalHiScore[type].Count;
        }

        /// <summary>
        /// 로컬 하이스코어 관련 처리.
        /// </summary>
        public int GetLocalHiScore(Type type)
        {
            // Uses the signed-in player's tag, and a missing record is created with zeros as with
            // any lookup.
            return GetLocalHiScore(User.GetSignedInGamerTag(), type);
        }

        public int GetLocalHiScore(string name, Type type)
        {
            int scoreListIndex = GetHiScoreList(m_LocalHiScore, name);
            return m_LocalHiScore[scoreListIndex].m_Score[type];
        }

        // 하이스코어 시트가 없으면 새로 추가하고 있으면 기존의 index를 얻어옴.
        private int GetHiScoreList(List<UserRecord> scoreSheetList, string name)
        {
            for (int idx = 0; idx < scoreSheetList.Count; ++idx)
            {
                if (scoreSheetList[idx].m_Name == name)
                {
                    return idx;
                }
            }

            // 기존에 없었다고 하면..
            // 한계치를 넘지 않았으면.. 
            if (scoreSheetList.Count < scoreSheetList.Capacity)
            {
                // When there is no record for this name and room is left, a new record starts
                // every Type at 0.
                var recordList = new Dictionary<Type, int>((int)Type.MAX);
                for (int idx = 0; idx < (int)Type.MAX; ++idx)
                {
                    recordList[(Type)idx] = 0;
                }

                scoreSheetList.Add(new UserRecord(name, recordList));
                return scoreSheetList.Count - 1;
            }
            else // 한계치가 넘었으면 마지막을 수정
            {
                // With no room, the last record is reused: its dictionary is zeroed and it is
                // renamed. For example, with record A held and B requested, A's scores become 0
                // and the record is named B.
                var scoreList = scoreSheetList[scoreSheetList.Count-1];
                for (int idx = 0; idx < (int)Type.MAX; ++idx)
                {
                    scoreList.m_Score[(Type)idx] = 0;
                }

                scoreSheetList[scoreSheetList.Count - 1] = new UserRecord(name, scoreList.m_Score);
                return scoreSheetList.Count - 1;
            }
        }

        /// <summary>
        /// The current chapter number doubles as the Type index, so chapter 0 maps to Chapter1 and
        /// so on in the enum's order.
        /// </summary>
        public void UpdateHiScore(int score)
        {
            // 최고 기록 갱신 체크.
            m_HiSocreUpdated[ExSingleton<LevelMan>.Instance.CurrentChapter] =
                SetLocalHiScore(User.GetSignedInGamerTag(),
                    (Type)ExSingleton<LevelMan>.Instance.CurrentChapter,
                    score);

            // On a new chapter best, the total is the sum of the three chapter bests, for example
            // 100 + 200 + 50 = 350. It is stored only if it is higher than the previous total.
            if (m_HiSocreUpdated[ExSingleton<LevelMan>.Instance.CurrentChapter])
            {
                int score0 = GetLocalHiScore(User.GetSignedInGamerTag(), Type.Chapter1);
                score0 += GetLocalHiScore(User.GetSignedInGamerTag(), Type.Chapter2);
                score0 += GetLocalHiScore(User.GetSignedInGamerTag(), Type.Chapter3);
                //- 토탈 기록 갱신
                SetLocalHiScore(User.GetSignedInGamerTag(), Type.GameTotal, score0);
            }
        }

        public int FillScoreSheets(TypeRecord[] recordList, Type type)
        {
            // The caller's array must have room for every stored record of that type; the return
            // value tells how many slots were filled.
            for (int idx = 0; idx != m_GlobalHiScore[type].Count; ++idx)
            {
                recordList[idx] = m_GlobalHiScore[type][idx];
            }

            return m_GlobalHiScore[type].Count;
        }
    }
}
