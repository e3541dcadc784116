/*
 * A string-keyed state machine in which each named state has Enter, Update and Leave hooks, and
 * only the current state's Update runs on each task tick. The tick delegate is registered with the
 * ExTask singleton when the first state is added and unregistered when the last is removed. The
 * finite flag chosen at construction picks between the Register and RegisterInfinite calls.
 * SetState leaves the current state before entering the new one, and a null or empty name leaves
 * no state active. State names must be unique, because Dictionary.Add throws on a duplicate.
 */
using System.Collections.Generic;
using System;

using Microsoft.Xna.Framework;

//finite state machine
namespace ExEngine
{
    public class ExFSM
    {
        /// <summary>
        /// 状态机状态
        /// </summary>
        public interface IState
        {
            void Enter();
            void Update(GameTime time);
            void Leave();
        }

        /// <summary>
        /// 状态机状态
        /// </summary>
        private class CState : IState
        {
            /// <summary>
            /// Any hook may be null; the wrapper methods skip a null hook.
            /// </summary>
            public Action enter;
            public Action<GameTime> update;
            public Action leave;

            public CState() : base() { }
            public CState(Action enter, Action<GameTime> update, Action leave)
            {
                this.enter = enter;
                this.update = update;
                this.leave = leave;
            }

            public void Enter()
            {
                if (enter != null)
                    enter();
            }

            public void Update(GameTime time)
            {
                if (update != null)
                    update(time);
            }

            public void Leave()
            {
                if (leave != null)
                    leave();
            }
        }

        private string m_State;                         //当前状态
        private bool m_Finite;                          //状态机是否是有限的
        private Dictionary<string, IState> m_mapState;  //状态集
        /// <summary>
        /// Created once, so the same delegate object is passed to each register and unregister
        /// call.
        /// </summary>
        private ExTask.TASK m_Update;

        public ExFSM(bool finite)
        {
            m_Finite = finite;
            m_State = null;
            m_mapState = new Dictionary<string, IState>();
            m_Update = new ExTask.TASK(Update);
        }

        /// <summary>
        /// 获取当前状态
        /// </summary>
        /// <returns></returns>
        public string GetState()
        {
            return m_State;
        }

        /// <summary>
        /// 设置新状态
        /// </summary>
        /// <param name="newState"></param>
        public void SetState(string newState)
        {
            // The old state's Leave runs before m_State changes, so setting the same name again
            // leaves and re-enters that state.
            ResetState();

            m_State = newState;
            if (!string.IsNullOrEmpty(m_State))
            {
                // Throws KeyNotFoundException for a name that was never added, and by then m_State
                // already holds that name.
                m_mapState[m_State].Enter();
            }
        }

        /// <summary>
        /// 重置状态
        /// </summary>
        public void ResetState()
        {
            if (!string.IsNullOrEmpty(m_State))
            {
                m_mapState[m_State].Leave();
            }
            m_State = null;
        }

        /// <summary>
        /// 添加状态机状态(状态需要自己实现)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="state"></param>
        public void AddState(string name, Action enter, Action<GameTime> update, Action leave)
        {
            // Registers the tick only when adding to an empty map.
            if (m_mapState.Count == 0)
            {
                if (m_Finite)
                {
                    ExSingleton<ExTask>.Instance.Register(m_Update);
                }
                else
                {
                    ExSingleton<ExTask>.Instance.RegisterInfinite(m_Update);
                }
            }

            m_mapState.Add(name, new CState(enter, update, leave));
        }

        /// <summary>
        /// 添加状态机状态(状态需要自己实现)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="state"></param>
        public void AddState(string name, IState state)
        {
            if (m_mapState.Count == 0)
            {
                if (m_Finite)
                {
                    ExSingleton<ExTask>.Instance.Register(m_Update);
                }
                else
                {
                    ExSingleton<ExTask>.Instance.RegisterInfinite(m_Update);
                }
            }

            m_mapState.Add(name, state);
        }

        /// <summary>
        /// 删除状态机状态
        /// </summary>
        /// <param name="name"></param>
        public void DelState(string name)
        {
            // If the state being removed is active, it is left first so its Leave hook runs.
            if (m_State == name)
            {
                ResetState();
            }

            // Unregisters only when this call removed the last state; an unknown name changes
            // nothing.
            if (m_mapState.Remove(name) && (m_mapState.Count == 0))
            {
                if (m_Finite)
                {
                    ExSingleton<ExTask>.Instance.UnRegister(m_Update);
                }
                else
                {
                    ExSingleton<ExTask>.Instance.UnRegisterInfinite(m_Update);
                }
            }
        }

        /// <summary>
        /// 删除所有状态机状态
        /// </summary>
        public void DelAllState()
        {
            ResetState();

            m_mapState.Clear();

            // Unregisters even if no states were present when this was called.
            if (m_Finite)
            {
                ExSingleton<ExTask>.Instance.UnRegister(m_Update);
            }
            else
            {
                ExSingleton<ExTask>.Instance.UnRegisterInfinite(m_Update);
            }
        }

        //更新
        private ExTask.ReturnType Update(GameTime time)
        {
            // With no active state the tick does nothing. It always returns Continue, so only
            // DelState or DelAllState takes it off the task list.
            if (!string.IsNullOrEmpty(m_State))
                m_mapState[m_State].Update(time);

            return ExTask.ReturnType.Continue;
        }
    }
}
