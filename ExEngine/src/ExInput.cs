/*
 * Polls four gamepads and the keyboard each frame and turns button, stick and key changes into
 * named messages sent through ExMessenger. Register finds or creates a cached PadEvent or KeyEvent
 * for the binding, registers the handler under that event's msg string, and adds the event to the
 * active map. UnRegister drops the event from the map once the messenger reports no handlers left
 * for it. Update reads device states and compares each active binding with its stored previous
 * state to decide whether its HandlerType fires. It then delivers the queued bindings with no
 * argument, a button or key state, or a stick position, depending on the handler signature.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ExEngine {
  public class ExInput : ExSingleton<ExInput> {
    /// <summary>
    /// Compares PlayerIndex values directly and uses the enum's integer as the hash, for the
    /// pad-state dictionary.
    /// </summary>
    class PlayerIndexComparer : IEqualityComparer<PlayerIndex> {
      public bool Equals (PlayerIndex lhs, PlayerIndex rhs) {
        return lhs == rhs;
      }

      public int GetHashCode (PlayerIndex playerIndex) {
        return (int)playerIndex;
      }
    }

    /// <summary>
    /// Up fires on a change to released and Down on a change to pressed. Event fires on any change
    /// and Update fires every polled frame. Stick bindings only ever fire for Event and Update.
    /// </summary>
    public enum HandlerType {
      Up,
      Down,
      Event,
      Update
    }

    /// <summary>
    /// One button-combination binding on one pad; param_state and param_pos choose whether handlers
    /// get a ButtonState, a Vector2, or nothing.
    /// </summary>
    internal class PadEvent {
      public PlayerIndex index;
      public Buttons[] buttons;
      public HandlerType type;
      public ButtonState prev_state;
      public Vector2 prev_pos;
      public bool param_state;
      public bool param_pos;
      public string msg;
      public PadEvent (PlayerIndex index, Buttons[] buttons, HandlerType type, bool param_state, bool param_pos) {
        this.index = index;
        this.buttons = buttons;
        this.type = type;
        this.prev_state = ButtonState.Released;
        this.prev_pos = new Vector2 (0, 0);
        this.param_state = param_state;
        this.param_pos = param_pos;
        // Example: PlayerIndex.One, HandlerType.Down, a ButtonState handler and button A give
        // PAD_INPUT_One_Down_True_False_A; buttons are appended in the order given.
        msg = string.Format ("PAD_INPUT_{0}_{1}_{2}_{3}", index, type, param_state, param_pos);
        for (int i = 0 ; i != buttons.Length ; i++) {
          msg += string.Format ("_{0}", buttons[i]);
        }
        // Seeding prev_state from the live pad means a combination already held at registration
        // does not fire Down on the first poll; a disconnected pad leaves it Released.
        InitState ();
      }
      private void InitState () {
        GamePadState stateGamePad = GamePad.GetState(index);
        if (stateGamePad.IsConnected) {
          ButtonState newState = prev_state;
          // The combination counts as pressed only if every button is down: for [A, B] with B up,
          // the result is Released. An empty array leaves prev_state unchanged.
          for (int i = 0; i != buttons.Length; i++) {
            if (stateGamePad.IsButtonUp (buttons[i])) {
              newState = ButtonState.Released;
              break;
            }
            newState = ButtonState.Pressed;
          }
          prev_state = newState;
        }
      }
      /// <summary>
      /// Order-insensitive match: the lengths must agree and each stored button must appear in the
      /// given array. Because of this, a lookup for [B, A] returns the event cached for [A, B], and
      /// that event keeps the msg built from [A, B].
      /// </summary>
      public bool Equals (PlayerIndex index, Buttons[] buttons, HandlerType type, bool param_state, bool param_pos) {
        if (this.index != index) return false;
        if (this.type != type) return false;
        if (this.param_state != param_state) return false;
        if (this.param_pos != param_pos) return false;
        if (this.buttons.Length != buttons.Length) return false;
        for (int i = 0; i != this.buttons.Length; i++) {
          if (!IsInArray (this.buttons[i], buttons)) return false;
        }
        return true;
      }
      private bool IsInArray (Buttons button, Buttons[] buttons) {
        for (int i = 0; i != buttons.Length; i++) {
          if (button == buttons[i]) return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Keyboard counterpart of PadEvent, with no player index or stick position; all keys in keys
    /// must be down for the binding to count as Down.
    /// </summary>
    internal class KeyEvent {
      public Keys[] keys;
      public HandlerType type;
      public KeyState prev_state;
      public bool param_state;
      public string msg;
      public KeyEvent (Keys[] keys, HandlerType type, bool param_state) {
        this.keys = keys;
        this.type = type;
        this.prev_state = KeyState.Up;
        this.param_state = param_state;
        // Example: key Space with a plain Action and HandlerType.Down gives
        // KEY_INPUT_Down_False_Space.
        msg = string.Format ("KEY_INPUT_{0}_{1}", type, param_state);
        for (int i = 0; i != keys.Length ; i++) {
          msg += string.Format ("_{0}", keys[i]);
        }
        InitState ();
      }
      private void InitState () {
        KeyboardState stateKeyboard = Keyboard.GetState();
        KeyState newState = prev_state;
        for (int i = 0 ; i != keys.Length ; i++){
          if (stateKeyboard.IsKeyUp (keys[i])) {
            newState = KeyState.Up;
            break;
          }
          newState = KeyState.Down;
        }
        prev_state = newState;
      }
      public bool Equals (Keys[] keys, HandlerType type, bool param_state) {
        if (this.type != type) return false;
        if (this.param_state != param_state) return false;
        if (this.keys.Length != keys.Length) return false;
        for (int i = 0; i != this.keys.Length; i++) {
          if (!IsInArray (this.keys[i], keys)) return false;
        }
        return true;
      }
      private bool IsInArray (Keys key, Keys[] keys) {
        for (int i = 0; i != keys.Length; i++) {
          if (key == keys[i]) return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Every binding ever looked up, including by UnRegister, stays here and is never removed, so
    /// later lookups return the same object with its stored previous state.
    /// </summary>
    private List<PadEvent> m_cachedPadEvent;
    private List<KeyEvent> m_cachedKeyEvent;

    /// <summary>
    /// Active bindings keyed by msg; only these are polled, and a second handler for the same
    /// binding reuses its single entry.
    /// </summary>
    private Dictionary<string, PadEvent> m_mapPadEvent;
    private Dictionary<string, KeyEvent> m_mapKeyEvent;

    /// <summary>
    /// Bindings that fired during the current Update; the check methods fill these and SendMessage
    /// empties them.
    /// </summary>
    private List<PadEvent> m_listPadEvent;
    private List<KeyEvent> m_listKeyEvent;

    /// <summary>
    /// Latest state of each pad, refreshed by GamePadsCheck; it stays empty until the first Update.
    /// </summary>
    private Dictionary<PlayerIndex, GamePadState> m_mapPadState;

    public ExInput () : base () {
      ExSingleton<ExLogger>.Instance.Log ("ExInput()");
      m_cachedPadEvent = new List<PadEvent>();
      m_cachedKeyEvent = new List<KeyEvent>();
      m_mapPadEvent = new Dictionary<string, PadEvent>();
      m_mapKeyEvent = new Dictionary<string, KeyEvent>();
      m_listPadEvent = new List<PadEvent>();
      m_listKeyEvent = new List<KeyEvent>();
      m_mapPadState = new Dictionary<PlayerIndex, GamePadState>(4, new PlayerIndexComparer());
    }

    /// <summary>
    /// Linear search through the cache; a new event is created and cached only if no equal one
    /// exists.
    /// </summary>
    private PadEvent GetPadEvent(PlayerIndex index, Buttons[] buttons, HandlerType type, bool param_state, bool param_pos) {
      for (int i = 0; i != m_cachedPadEvent.Count; i++) {
        if (m_cachedPadEvent[i].Equals (index, buttons, type, param_state, param_pos))
          return m_cachedPadEvent[i];
      }
      PadEvent pad = new PadEvent(index, buttons, type, param_state, param_pos);
      m_cachedPadEvent.Add (pad);
      return pad;
    }

    private KeyEvent GetKeyEvent (Keys[] keys, HandlerType type, bool param_state) {
      for (int i = 0; i != m_cachedKeyEvent.Count; i++) {
        if (m_cachedKeyEvent[i].Equals (keys, type, param_state))
          return m_cachedKeyEvent[i];
      }
      KeyEvent key = new KeyEvent(keys, type, param_state);
      m_cachedKeyEvent.Add (key);
      return key;
    }

    public void Register (PlayerIndex index, Buttons button, HandlerType type, Action action) {
      Buttons[] buttons = new Buttons[]{ button };
      Register (index, buttons, type, action);
    }

    public void Register (PlayerIndex index, Buttons[] buttons, HandlerType type, Action action) {
      // A plain Action takes no argument, so both parameter flags are false.
      PadEvent pad = GetPadEvent (index, buttons, type, false, false);
      ExSingleton<ExMessenger>.Instance.Register (pad.msg, action);
      m_mapPadEvent[pad.msg] = pad;
    }

    public void UnRegister (PlayerIndex index, Buttons button, HandlerType type, Action action) {
      Buttons[] buttons = new Buttons[]{ button };
      UnRegister (index, buttons, type, action);
    }

    public void UnRegister (PlayerIndex index, Buttons[] buttons, HandlerType type, Action action) {
      PadEvent pad = GetPadEvent (index, buttons, type, false, false);
      ExSingleton<ExMessenger>.Instance.UnRegister (pad.msg, action);
      // The binding stops being polled only once no handlers remain for its msg; the cached event
      // and its previous state remain.
      if (ExSingleton<ExMessenger>.Instance.GetHandlerCount(pad.msg) == 0) {
        m_mapPadEvent.Remove (pad.msg);
      }
    }

    public void Register (PlayerIndex index, Buttons button, HandlerType type, Action<ButtonState> action) {
      Buttons[] buttons = new Buttons[]{ button };
      Register(index, buttons, type, action);
    }

    public void Register (PlayerIndex index, Buttons[] buttons, HandlerType type, Action<ButtonState> action) {
      PadEvent pad = GetPadEvent (index, buttons, type, true, false);
      ExSingleton<ExMessenger>.Instance.Register (pad.msg, action);
      m_mapPadEvent[pad.msg] = pad;
    }

    public void UnRegister (PlayerIndex index, Buttons button, HandlerType type, Action<ButtonState> action) {
      Buttons[] buttons = new Buttons[]{ button };
      UnRegister (index, buttons, type, action);
    }

    public void UnRegister (PlayerIndex index, Buttons[] buttons, HandlerType type, Action<ButtonState> action) {
      PadEvent pad = GetPadEvent (index, buttons, type, true, false);
      ExSingleton<ExMessenger>.Instance.UnRegister (pad.msg, action);
      if (ExSingleton<ExMessenger>.Instance.GetHandlerCount(pad.msg) == 0) {
        m_mapPadEvent.Remove (pad.msg);
      }
    }

    /// <summary>
    /// Stick bindings take a single button. CheckSticks reads the left thumbstick for
    /// Buttons.LeftStick and the right thumbstick for any other button.
    /// </summary>
    public void Register (PlayerIndex index, Buttons button, HandlerType type, Action<Vector2> action) {
      Buttons[] buttons = new Buttons[]{ button };
      PadEvent pad = GetPadEvent (index, buttons, type, false, true);
      ExSingleton<ExMessenger>.Instance.Register (pad.msg, action);
      m_mapPadEvent[pad.msg] = pad;
    }

    public void UnRegister (PlayerIndex index, Buttons button, HandlerType type, Action<Vector2> action) {
      Buttons[] buttons = new Buttons[]{ button };
      PadEvent pad = GetPadEvent (index, buttons, type, false, true);
      ExSingleton<ExMessenger>.Instance.UnRegister (pad.msg, action);
      if (ExSingleton<ExMessenger>.Instance.GetHandlerCount(pad.msg) == 0) {
        m_mapPadEvent.Remove (pad.msg);
      }
    }

    public void Register (Keys key, HandlerType type, Action action) {
      Keys[] keys = new Keys[]{ key };
      Register(keys, type, action);
    }

    public void Register (Keys[] keys, HandlerType type, Action action) {
      KeyEvent key = GetKeyEvent(keys, type, false);
      ExSingleton<ExMessenger>.Instance.Register (key.msg, action);
      m_mapKeyEvent[key.msg] = key;
    }

    public void UnRegister (Keys key, HandlerType type, Action action) {
      Keys[] keys = new Keys[]{ key };
      UnRegister(keys, type, action);
    }

    public void UnRegister (Keys[] keys, HandlerType type, Action action) {
      KeyEvent key = GetKeyEvent(keys, type, false);
      ExSingleton<ExMessenger>.Instance.UnRegister (key.msg, action);
      if (ExSingleton<ExMessenger>.Instance.GetHandlerCount(key.msg) == 0) {
        m_mapKeyEvent.Remove (key.msg);
      }
    }

    public void Register (Keys key, HandlerType type, Action<KeyState> action) {
      Keys[] keys = new Keys[]{ key };
      Register (keys, type, action);
    }

    public void Register (Keys[] keys, HandlerType type, Action<KeyState> action) {
      // A KeyState handler sets param_state, which gives a different msg and a separate KeyEvent
      // from a plain Action on the same keys.
      KeyEvent key = GetKeyEvent(keys, type, true);
      ExSingleton<ExMessenger>.Instance.Register (key.msg, action);
      m_mapKeyEvent[key.msg] = key;
    }

    public void UnRegister (Keys key, HandlerType type, Action<KeyState> action) {
      Keys[] keys = new Keys[]{ key };
      UnRegister (keys, type, action);
    }

    public void UnRegister (Keys[] keys, HandlerType type, Action<KeyState> action) {
      KeyEvent key = GetKeyEvent(keys, type, true);
      ExSingleton<ExMessenger>.Instance.UnRegister (key.msg, action);
      if (ExSingleton<ExMessenger>.Instance.GetHandlerCount(key.msg) == 0) {
        m_mapKeyEvent.Remove (key.msg);
      }
    }

    /// <summary>
    /// All pad and key checks run before anything is sent. Handlers therefore run after every
    /// previous state is updated, and handlers that call Register or UnRegister do not modify a map
    /// while it is being enumerated.
    /// </summary>
    public void Update () {
      GamePadsCheck ();
      KeyboardCheck ();
      SendMessage ();
    }

    public void GamePadsCheck() {
      // All four pads are read every frame, even with no bindings, because IsPadConnected reads
      // this cache.
      m_mapPadState[PlayerIndex.One] = GamePad.GetState(PlayerIndex.One);
      m_mapPadState[PlayerIndex.Two] = GamePad.GetState(PlayerIndex.Two);
      m_mapPadState[PlayerIndex.Three] = GamePad.GetState(PlayerIndex.Three);
      m_mapPadState[PlayerIndex.Four] = GamePad.GetState(PlayerIndex.Four);
      var enumarator = m_mapPadEvent.GetEnumerator ();
      while (enumarator.MoveNext ()) {
        var stateGamePad = m_mapPadState[enumarator.Current.Value.index];
        // Bindings on disconnected pads are skipped, so their previous state stays as it was
        // before the disconnect.
        if (stateGamePad.IsConnected) {
          // CheckSticks handles position bindings and returns true; every other binding falls
          // through to the button check.
          if (!CheckSticks (ref stateGamePad, enumarator.Current)) {
            CheckButtons (ref stateGamePad, enumarator.Current); 
          }
        }
      }
    }

    private bool CheckSticks (ref GamePadState stateGamePad, KeyValuePair<string, PadEvent> kvp) {
      if (!kvp.Value.param_pos)
        return false;
      Buttons button = kvp.Value.buttons[0];
      Vector2 newPos = kvp.Value.prev_pos;
      if (button == Buttons.LeftStick) {
        GamePadThumbSticks sticks = stateGamePad.ThumbSticks;
        newPos = sticks.Left;
      } else {
        newPos = stateGamePad.ThumbSticks.Right;
      }
      if (CheckSendMsg (ref newPos, kvp)) {
        m_listPadEvent.Add (kvp.Value);
      }
      // prev_pos is updated only after the comparison, so Event compares against last frame's
      // position; SendMessage later sends this new value.
      kvp.Value.prev_pos = newPos;
      return true;
    }

    private bool CheckSendMsg (ref Vector2 newPos, KeyValuePair<string, PadEvent> kvp) {
      switch (kvp.Value.type) {
      case HandlerType.Event:
        // This is an exact float comparison, so any change in stick position fires Event.
        if (newPos != kvp.Value.prev_pos)
          return true;
        break;
      case HandlerType.Update:
        return true;
      default:
        // Up and Down have no meaning for a stick position and never fire.
        return false;
      }
      return false;
    }

    private void CheckButtons (ref GamePadState stateGamePad, KeyValuePair<string, PadEvent> kvp) {
      ButtonState newState = kvp.Value.prev_state;
      for (int i = 0; i != kvp.Value.buttons.Length; i++) {
        if (stateGamePad.IsButtonUp (kvp.Value.buttons[i])) {
          newState = ButtonState.Released;
          break;
        }
        newState = ButtonState.Pressed;
      }
      // The comparison runs against the old prev_state before it is overwritten, and SendMessage
      // later sends the overwritten, current state.
      if (CheckSendMsg (ref newState, kvp)) {
        m_listPadEvent.Add (kvp.Value);
      }
      kvp.Value.prev_state = newState;
    }

    private bool CheckSendMsg(ref ButtonState newState, KeyValuePair<string, PadEvent> kvp) {
      switch (kvp.Value.type) {
      // Example: going from Released to Pressed fires Down and Event but not Up; with no change,
      // only Update fires.
      case HandlerType.Up:
        if (newState != kvp.Value.prev_state && newState == ButtonState.Released)
          return true;
        break;
      case HandlerType.Down:
        if (newState != kvp.Value.prev_state && newState == ButtonState.Pressed)
          return true;
        break;
      case HandlerType.Event:
        if (newState != kvp.Value.prev_state)
          return true;
        break;
      case HandlerType.Update:
        return true;
      default:
        return false;
      }
      return false;
    }

    public void KeyboardCheck () {
      // One keyboard snapshot is shared by every key binding this frame. Unlike gamepads, there is
      // no connection check.
      var stateKeyboard = Keyboard.GetState();
      foreach (var kvp in m_mapKeyEvent) {
        KeyState newState = kvp.Value.prev_state;
        foreach (Keys k in kvp.Value.keys) {
          if (stateKeyboard.IsKeyUp (k)) {
            newState = KeyState.Up;
            break;
          }
          newState = KeyState.Down;
        }
        if (CheckSendMsg (ref newState, kvp)) {
          m_listKeyEvent.Add (kvp.Value);
        }
        kvp.Value.prev_state = newState;
      }
    }

    private bool CheckSendMsg (ref KeyState newState, KeyValuePair<string, KeyEvent> kvp) {
      switch (kvp.Value.type) {
      case HandlerType.Up:
        if (newState != kvp.Value.prev_state && newState == KeyState.Up)
          return true;
        break;
      case HandlerType.Down:
        if (newState != kvp.Value.prev_state && newState == KeyState.Down)
          return true;
        break;
      case HandlerType.Event:
        if (newState != kvp.Value.prev_state)
          return true;
        break;
      case HandlerType.Update:
        return true;
      default:
        return false;
      }
      return false;
    }

    private void SendMessage () {
      for (int i = 0; i != m_listPadEvent.Count; i++) {
        // param_pos is tested first because stick bindings set only that flag; the value sent is
        // the position or state just stored by the check.
        if (m_listPadEvent[i].param_pos) {
          ExSingleton<ExMessenger>.Instance.Send (m_listPadEvent[i].msg, m_listPadEvent[i].prev_pos);
        } else if (m_listPadEvent[i].param_state) {
          ExSingleton<ExMessenger>.Instance.Send (m_listPadEvent[i].msg, m_listPadEvent[i].prev_state);
        } else {
          ExSingleton<ExMessenger>.Instance.Send (m_listPadEvent[i].msg);
        }
      }
      // Clearing after delivery means each binding fires at most once per Update, since each map
      // entry is visited once.
      m_listPadEvent.Clear ();
      for (int i = 0; i != m_listKeyEvent.Count; i++) {
        if (m_listKeyEvent[i].param_state) {
          ExSingleton<ExMessenger>.Instance.Send (m_listKeyEvent[i].msg, m_listKeyEvent[i].prev_state);
        } else {
          ExSingleton<ExMessenger>.Instance.Send (m_listKeyEvent[i].msg);
        }
      }
      m_listKeyEvent.Clear ();
    }

    public void SetVibration (PlayerIndex playerIndex, float left, float right, float duration) {
      // Turns vibration on, waits duration seconds of game time through ExWaitInterval, then sets
      // both motors to 0.
      ExSequence seq = new ExSequence( new ExInterval[]
        {
          new ExFuncInterval<PlayerIndex, float, float>(SetVibration, playerIndex, left, right),
          new ExWaitInterval(duration),
          new ExFuncInterval<PlayerIndex, float, float>(SetVibration, playerIndex, 0, 0)
        });
      seq.Play ();
    }

    public void SetVibration (PlayerIndex playerIndex, float left, float right) {
      GamePad.SetVibration(playerIndex, left, right);
    }

    public bool IsPadConnected (PlayerIndex playerIndex) {
      // Reads the state cached by the last GamePadsCheck, not the live pad; before the first
      // Update the lookup throws KeyNotFoundException.
      return m_mapPadState[ playerIndex ].IsConnected;
    }
  }
}
