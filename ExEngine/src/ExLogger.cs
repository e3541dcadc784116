/*
 * Keeps a bounded list of recent log lines, newest first, echoes each to Trace, and draws them on
 * screen while the display is toggled on. Log, both overloads, and Draw carry
 * [Conditional("TRACE")], so calls to them are dropped from callers built without TRACE. Log fills
 * the list and Draw reads it. Toggle flips the flag that Draw checks.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine
{
    /// <summary>
    /// It's a logger .
    /// <remarks>
    /// 1.You can use ExUtility.Log() to log informations . 
    /// 2.It will be drawn on **Release** version .
    /// </remarks>
    /// </summary>
    public class ExLogger : ExSingleton<ExLogger>
    {
        #region Private Members
        /// <summary>
        /// One shared buffer, cleared and refilled for each formatted Log call.
        /// </summary>
        private StringBuilder m_StringBuilder;
        private bool m_Show;
        private LinkedList<string> m_listLog;

        private ExSpriteText m_Text;

        /// <summary>
        /// Once the list passes this count, the oldest entry is dropped.
        /// </summary>
        private const int MAX_LOG = 50;
        private const float START_Y = 500.0f;
        private const float END_Y = 100.0f;
        private const float DIFF_Y = 20.0f;
        #endregion

        #region Public Properties
        public bool Show
        {
            get
            {
                return m_Show;
            }
        }
        #endregion

        #region Public Methods

        public ExLogger()
        {
            m_Show = false;
            m_listLog  = new LinkedList<string>();
            m_StringBuilder = new StringBuilder(256);
        }

        public void Toggle()
        {
            m_Show = !m_Show;
        }

        /// <summary>
        /// The compiler drops calls to this method, and the evaluation of their arguments, in code
        /// built without TRACE.
        /// </summary>
        [Conditional("TRACE")]
        public void Log(string format, params object[] args)
        {
            m_StringBuilder.Remove(0, m_StringBuilder.Length);
            m_StringBuilder.AppendFormat(format, args);

            Log(m_StringBuilder.ToString());
        }

        [Conditional("TRACE")]
        public void Log(string log)
        {
            Trace.WriteLine(log);
            // Adding at the front keeps the list newest first. Draw relies on this order, and
            // RemoveLast then trims the oldest entry.
            m_listLog.AddFirst(log);

            if (m_listLog.Count > MAX_LOG)
            {
                m_listLog.RemoveLast();
            }
        }

        [Conditional("TRACE")]
        public void Draw()
        {
            if (m_Show)
            {
                if (m_Text == null)
                {
                    // The text drawer is created on the first Draw while shown, not in the
                    // constructor.
                    m_Text = new ExSpriteText();
                }

                float y = START_Y;

                LinkedList<string>.Enumerator it = m_listLog.GetEnumerator();

                while (it.MoveNext())
                {
                    m_Text.DrawText(new Vector2(0, y), Color.White, it.Current);
                    y -= DIFF_Y;

                    // Example trace: lines are drawn at 500, 480, … 100. After the line at 100, y
                    // becomes 80 and the loop ends, whatever remains in the list.
                    if (y < END_Y)
                    {
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
