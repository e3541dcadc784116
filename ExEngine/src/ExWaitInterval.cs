/*
 * Waits a set number of seconds of game time. While playing, each Update subtracts the frame's
 * elapsed seconds, and at zero the interval restarts if started by Loop or stops otherwise. Play,
 * Loop and Stop reset the remaining time, while the inherited Pause and Resume keep it.
 */
using Microsoft.Xna.Framework;

namespace ExEngine {
  public class ExWaitInterval : ExInterval {
    private double m_WaitTime;
    private double m_RemainTime;
    public double WaitTime {
      get { return m_WaitTime; }
      // Changing WaitTime leaves the current countdown alone; it takes effect at the next Play,
      // Loop or Stop.
      set { m_WaitTime = value; }
    }
    public ExWaitInterval (double time) : base () {
      SetTime (time);
    }

    public void SetTime (double time) {
      m_WaitTime = time;
      m_RemainTime = m_WaitTime;
    }

    public override void Stop () {
      base.Stop ();
      SetTime (m_WaitTime);
    }

    public override void Play () {
      base.Play ();
      SetTime (m_WaitTime);
    }

    public override void Loop () {
      base.Loop ();
      SetTime (m_WaitTime);
    }

    private void CheckStop (double elapsed) {
      m_RemainTime -= elapsed;
      // Example: a 1.0 s wait at 0.4 s frames ends on the third frame at -0.2, and that overshoot
      // is dropped when restarting.
      if (m_RemainTime <= 0.0f) {
        if (loop){
          Loop();
        } else {
          Stop ();
        }
      }
    }

    public override ExTask.ReturnType Update (GameTime time) {
      switch (status) {
      case Status.Play:
        CheckStop (time.ElapsedGameTime.TotalSeconds);
        return ExTask.ReturnType.Continue;
      case Status.Stop:
      case Status.Pause:
        return ExTask.ReturnType.Continue;
      }
      return ExTask.ReturnType.Done;
    }
  }
}
