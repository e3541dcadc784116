/*
 * Routes string-keyed messages to registered delegates of zero to four arguments. Each delegate is
 * wrapped in a CHandler subclass. The wrappers sit in a shared cache, so one delegate registered
 * under several messages uses a single wrapper. m_mapMSG maps each message to the list of wrappers
 * to call. UnRegister never shrinks a list: it sets the slot to null, so a Send looping over that
 * list keeps valid indices. m_NestedSend counts Send calls in progress, and CleanUp drops the null
 * slots from every list only when the outermost Send returns.
 */
using System;
using System.Collections.Generic;

namespace ExEngine {
	public class ExMessenger : ExSingleton<ExMessenger> {
		#region Constructor
		/// <summary>
		/// Both containers start with capacity 32. Message keys are never removed once added, so a
		/// message keeps an empty list after all its handlers are gone.
		/// </summary>
		public ExMessenger() {
			ExSingleton<ExLogger>.Instance.Log("ExMessenger()");
			m_mapMSG = new Dictionary<string, ExArray<CHandler>>(32);
			m_cacheHandler = new List<CHandler>(32);
		}
		#endregion

		#region Public
		#region Properties
		/// <summary>
		/// Counts slots, so handlers unregistered during a Send still count until CleanUp runs.
		/// </summary>
		public int GetRegistrantCount(string message) {
			ExArray<CHandler> arrayHandler;
			if (m_mapMSG.TryGetValue(message, out arrayHandler)) {
				return arrayHandler.Count;
			}
			return 0;
		}
		#endregion

		/// <summary>
		/// Returns without adding anything if a delegate equal by Delegate.Equals is already
		/// registered for msg, so registering f twice under one message leaves one slot. Null slots
		/// are skipped by this check.
		/// </summary>
		public void Register(string msg, Action action) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null &&
						listHandler[i].EqualAction(action))
						return;
				}
			}
			// Reuse a wrapper already created for an equal delegate on any message, so the cache
			// grows only per distinct delegate. A cached wrapper is dropped once no message holds it.
			CAction cAction = GetHandlerFromCache(action) as CAction;
			if (cAction == null) {
				cAction = new CAction();
				cAction.action = action;
				m_cacheHandler.Add(cAction);
			}
			AddHandler(msg, cAction);
		}
		/// <summary>
		/// Same steps as the argument-free overload. EqualAction&lt;T&gt; only matches a wrapper
		/// holding an Action&lt;T&gt; of the same type, because delegates of different types never
		/// compare equal.
		/// </summary>
		public void Register<T>(string msg, Action<T> action) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null &&
						listHandler[i].EqualAction(action))
						return;
				}
			}
			CAction<T> cAction = GetHandlerFromCache<T>(action) as CAction<T>;
			if (cAction == null) {
				cAction = new CAction<T>();
				cAction.action = action;
				m_cacheHandler.Add(cAction);
			}
			AddHandler(msg, cAction);
		}
		/// <summary>
		/// Two-argument form of the same duplicate check, cache reuse and append.
		/// </summary>
		public void Register<T1, T2>(string msg, Action<T1, T2> action) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null &&
						listHandler[i].EqualAction(action))
						return;
				}
			}
			CAction<T1, T2> cAction = GetHandlerFromCache<T1, T2>(action) as CAction<T1, T2>;
			if (cAction == null) {
				cAction = new CAction<T1, T2>();
				cAction.action = action;
				m_cacheHandler.Add(cAction);
			}
			AddHandler(msg, cAction);
		}
		public void Register<T1, T2, T3>(string msg, Action<T1, T2, T3> action) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null &&
						listHandler[i].EqualAction(action))
						return;
				}
			}
			CAction<T1, T2, T3> cAction = GetHandlerFromCache<T1, T2, T3>(action) as CAction<T1, T2, T3>;
			if (cAction == null) {
				cAction = new CAction<T1, T2, T3>();
				cAction.action = action;
				m_cacheHandler.Add(cAction);
			}
			AddHandler(msg, cAction);
		}
		public void Register<T1, T2, T3, T4>(string msg, Action<T1, T2, T3, T4> action) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null &&
						listHandler[i].EqualAction(action))
						return;
				}
			}
			CAction<T1, T2, T3, T4> cAction = GetHandlerFromCache<T1, T2, T3, T4>(action) as CAction<T1, T2, T3, T4>;
			if (cAction == null) {
				cAction = new CAction<T1, T2, T3, T4>();
				cAction.action = action;
				m_cacheHandler.Add(cAction);
			}
			AddHandler(msg, cAction);
		}

		/// <summary>
		/// Sets the first matching slot to null instead of removing it, so a Send iterating this
		/// list does not shift. CleanUp drops the slot after the outermost Send. The slot is
		/// cleared before ReleaseFromCache so that scan no longer finds this occurrence.
		/// </summary>
		public void UnRegister(string msg, Action action) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null &&
						listHandler[i].EqualAction(action)) {
						CHandler handler = listHandler[i];
						listHandler[i] = null;
						// Example: f registered under "hit" and "die" shares one wrapper;
						// unregistering it from "hit" keeps the wrapper cached because "die" still
						// holds it.
						ReleaseFromCache(handler);
						return;
					}
				}
			}
		}
		/// <summary>
		/// Typed counterpart of the argument-free UnRegister; an Action&lt;T&gt; only matches a
		/// wrapper of the same Action&lt;T&gt; type.
		/// </summary>
		public void UnRegister<T>(string msg, Action<T> action) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null &&
						listHandler[i].EqualAction(action)) {
						CHandler handler = listHandler[i];
						listHandler[i] = null;
						ReleaseFromCache(handler);
						return;
					}
				}
			}
		}
		public void UnRegister<T1, T2>(string msg, Action<T1, T2> action) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null &&
						listHandler[i].EqualAction(action)) {
						CHandler handler = listHandler[i];
						listHandler[i] = null;
						ReleaseFromCache(handler);
						return;
					}
				}
			}
		}
		public void UnRegister<T1, T2, T3>(string msg, Action<T1, T2, T3> action) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null &&
						listHandler[i].EqualAction(action)) {
						CHandler handler = listHandler[i];
						listHandler[i] = null;
						ReleaseFromCache(handler);
						return;
					}
				}
			}
		}
		public void UnRegister<T1, T2, T3, T4>(string msg, Action<T1, T2, T3, T4> action) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null &&
						listHandler[i].EqualAction(action)) {
						CHandler handler = listHandler[i];
						listHandler[i] = null;
						ReleaseFromCache(handler);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Counts only non-null slots, so handlers unregistered but not yet cleaned up are
		/// excluded.
		/// </summary>
		public int GetHandlerCount(string msg) {
			ExArray<CHandler> listHandler = null;
			int count = 0;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null) {
						++count;
					}
				}
			}
			return count;
		}
		/// <summary>
		/// Every handler under msg must be an argument-free CAction, because the as cast gives null
		/// for any other wrapper type. A message with no list is ignored and leaves m_NestedSend
		/// untouched.
		/// </summary>
		public void Send(string msg) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				// The depth is raised before the loop so a Send made from inside a handler cannot
				// compact lists while this loop indexes them. Example: Send("a") at depth 1 calls
				// a handler that sends "b" (depth 2); "b" returns to depth 1 without CleanUp, and
				// CleanUp runs once "a" returns to 0.
				++m_NestedSend;
				for (int i = 0; i != listHandler.Count; ++i) {
					// Slots nulled by UnRegister are skipped, including slots a handler nulls
					// during this loop.
					if (listHandler[i] != null) {
						(listHandler[i] as CAction).Call();
					}
				}
				--m_NestedSend;
				if (m_NestedSend == 0) {
					// CleanUp compacts the lists of every message, not only msg.
					CleanUp();
				}
			}
		}
		/// <summary>
		/// Every handler under msg must have been registered as Action&lt;T&gt; with this same T,
		/// or the cast yields null.
		/// </summary>
		public void Send<T>(string msg, T t) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				++m_NestedSend;
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null) {
						(listHandler[i] as CAction<T>).Call(t);
					}
				}
				--m_NestedSend;
				if (m_NestedSend == 0) {
					CleanUp();
				}
			}
		}
		public void Send<T1, T2>(string msg, T1 t1, T2 t2) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				++m_NestedSend;
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null) {
						(listHandler[i] as CAction<T1, T2>).Call(t1, t2);
					}
				}
				--m_NestedSend;
				if (m_NestedSend == 0) {
					CleanUp();
				}
			}
		}
		public void Send<T1, T2, T3>(string msg, T1 t1, T2 t2, T3 t3) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				++m_NestedSend;
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null) {
						(listHandler[i] as CAction<T1, T2, T3>).Call(t1, t2, t3);
					}
				}
				--m_NestedSend;
				if (m_NestedSend == 0) {
					CleanUp();
				}
			}
		}
		public void Send<T1, T2, T3, T4>(string msg, T1 t1, T2 t2, T3 t3, T4 t4) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				++m_NestedSend;
				for (int i = 0; i != listHandler.Count; ++i) {
					if (listHandler[i] != null) {
						(listHandler[i] as CAction<T1, T2, T3, T4>).Call(t1, t2, t3, t4);
					}
				}
				--m_NestedSend;
				if (m_NestedSend == 0) {
					CleanUp();
				}
			}
		}
		#endregion

		#region Private
		#region Inner class
		/// <summary>
		/// Each EqualAction overload returns false unless a subclass of the matching arity
		/// overrides it, so comparing a delegate with a wrapper of another arity is false.
		/// </summary>
		internal abstract class CHandler {
			public virtual bool EqualAction(Action action) {
				return false;
			}
			public virtual bool EqualAction<A>(Action<A> action) {
				return false;
			}
			public virtual bool EqualAction<A, B>(Action<A, B> action) {
				return false;
			}
			public virtual bool EqualAction<A, B, C>(Action<A, B, C> action) {
				return false;
			}
			public virtual bool EqualAction<A, B, C, D>(Action<A, B, C, D> action) {
				return false;
			}
		}
		/// <summary>
		/// Equality defers to Delegate.Equals on the stored action.
		/// </summary>
		internal class CAction : CHandler {
			public Action action;
			public void Call() {
				action();
			}
			public override bool EqualAction(Action action) {
				return this.action.Equals(action);
			}
		}
		/// <summary>
		/// EqualAction&lt;A&gt; compares the stored Action&lt;T&gt; with an Action&lt;A&gt;; when A
		/// differs from T the delegate types differ and Equals returns false.
		/// </summary>
		internal class CAction<T> : CHandler {
			public Action<T> action;
			public void Call(T t) {
				action(t);
			}
			public override bool EqualAction<A>(Action<A> action) {
				return this.action.Equals(action);
			}
		}
		internal class CAction<T1, T2> : CHandler {
			public Action<T1, T2> action;
			public void Call(T1 t1, T2 t2) {
				action(t1, t2);
			}
			public override bool EqualAction<A, B>(Action<A, B> action) {
				return this.action.Equals(action);
			}
		}
		internal class CAction<T1, T2, T3> : CHandler {
			public Action<T1, T2, T3> action;
			public void Call(T1 t1, T2 t2, T3 t3) {
				action(t1, t2, t3);
			}
			public override bool EqualAction<A, B, C>(Action<A, B, C> action) {
				return this.action.Equals(action);
			}
		}
		internal class CAction<T1, T2, T3, T4> : CHandler {
			public Action<T1, T2, T3, T4> action;
			public void Call(T1 t1, T2 t2, T3 t3, T4 t4) {
				action(t1, t2, t3, t4);
			}
			public override bool EqualAction<A, B, C, D>(Action<A, B, C, D> action) {
				return this.action.Equals(action);
			}
		}
		#endregion

		#region Utility methods
		/// <summary>
		/// Creates the list, with capacity 32, on the first registration for msg; later
		/// registrations are appended after any null slots left by UnRegister.
		/// </summary>
		private void AddHandler(string msg, CHandler handler) {
			ExArray<CHandler> listHandler = null;
			if (m_mapMSG.TryGetValue(msg, out listHandler)) {
				listHandler.Add(handler);
			} else {
				listHandler = new ExArray<CHandler>(32);
				listHandler.Add(handler);
				m_mapMSG.Add(msg, listHandler);
			}
			ExSingleton<ExLogger>.Instance.Log("ExMessenger::AddHandler() {0}, {1}", msg, listHandler.Count);
		}
		/// <summary>
		/// Keeps the wrapper cached while any message list still holds this same instance, compared
		/// by reference; only when no list holds it is it removed from m_cacheHandler.
		/// </summary>
		private void ReleaseFromCache(CHandler handler) {
			foreach (KeyValuePair<string, ExArray<CHandler>> pair in m_mapMSG) {
				for (int i = 0; i != pair.Value.Count; ++i) {
					if (pair.Value[i] == handler) {
						return;
					}
				}
			}
			m_cacheHandler.Remove(handler);
		}
		/// <summary>
		/// Linear search of the cache by delegate equality; returns null when no cached wrapper
		/// holds an equal delegate.
		/// </summary>
		private CHandler GetHandlerFromCache(Action action) {
			for (int i = 0; i != m_cacheHandler.Count; ++i) {
				if (m_cacheHandler[i].EqualAction(action)) {
					return m_cacheHandler[i];
				}
			}
			return null;
		}
		private CHandler GetHandlerFromCache<T>(Action<T> action) {
			for (int i = 0; i != m_cacheHandler.Count; ++i) {
				if (m_cacheHandler[i].EqualAction<T>(action)) {
					return m_cacheHandler[i];
				}
			}
			return null;
		}
		private CHandler GetHandlerFromCache<T1, T2>(Action<T1, T2> action) {
			for (int i = 0; i != m_cacheHandler.Count; ++i) {
				if (m_cacheHandler[i].EqualAction<T1, T2>(action)) {
					return m_cacheHandler[i];
				}
			}
			return null;
		}
		private CHandler GetHandlerFromCache<T1, T2, T3>(Action<T1, T2, T3> action) {
			for (int i = 0; i != m_cacheHandler.Count; ++i) {
				if (m_cacheHandler[i].EqualAction<T1, T2, T3>(action)) {
					return m_cacheHandler[i];
				}
			}
			return null;
		}
		private CHandler GetHandlerFromCache<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action) {
			for (int i = 0; i != m_cacheHandler.Count; ++i) {
				if (m_cacheHandler[i].EqualAction<T1, T2, T3, T4>(action)) {
					return m_cacheHandler[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Removes null slots from every list in place. The dictionary itself is not changed, so
		/// editing its values while enumerating it is allowed.
		/// </summary>
		private void CleanUp() {
			Dictionary<string, ExArray<CHandler>>.Enumerator iter = m_mapMSG.GetEnumerator();
			while (iter.MoveNext()) {
				int i = 0;
				while (i != iter.Current.Value.Count) {
					if (iter.Current.Value[i] == null) {
						// i is not advanced after a removal, so whatever now sits at slot i is
						// tested next.
						iter.Current.Value.Remove(i);
						ExSingleton<ExLogger>.Instance.Log("ExMessenger::CleanUp() {0}, {1}", iter.Current.Key, iter.Current.Value.Count);
					} else {
						++i;
					}
				}
			}
		}
		#endregion

		#region Attributes
		/// <summary>
		/// Maps each message name to its wrappers in registration order; slots may be null until
		/// CleanUp.
		/// </summary>
		Dictionary<string, ExArray<CHandler>> m_mapMSG = null;
		/// <summary>
		/// Holds each wrapper registered under some message and not yet released; searched when
		/// registering so wrappers are reused.
		/// </summary>
		List<CHandler> m_cacheHandler = null;
		#endregion

		#region Variables
		/// <summary>
		/// Depth of Send calls in progress; zero means no Send loop is iterating a list.
		/// </summary>
		int m_NestedSend = 0;
		#endregion
		#endregion
	}
}
