/*
 * Base for timed actions run by the ExTask scheduler. Each interval wraps its abstract Update in
 * one task delegate. The control methods register that delegate only when entering Play and
 * unregister it only when leaving Play, so repeated Play or Resume calls do not add it twice.
 */
using Microsoft.Xna.Framework;

namespace ExEngine {
  public abstract class ExInterval {
    protected ExTask.TASK m_Update;
    protected ExInterval.Status status;
    protected bool loop;

    public enum Status {
      Stop,
      Pause,
      Play
    }

    public ExInterval.Status GetStatus (){
      return status;
    }

    public abstract ExTask.ReturnType Update (GameTime time);

    public ExInterval () {
      status = Status.Stop;
      m_Update = new ExTask.TASK (Update);
    }

    public virtual void Stop () {
      if (status == Status.Play) {
        ExSingleton<ExTask>.Instance.UnRegister (m_Update);
      }
      status = Status.Stop;
    }

    public virtual void Pause () {
      if (status == Status.Play) {
        ExSingleton<ExTask>.Instance.UnRegister (m_Update);
      }
      status = Status.Pause;
    }

    public virtual void Resume () {
      if (status != Status.Play) {
        ExSingleton<ExTask>.Instance.Register (m_Update);
      }
      status = Status.Play;
    }

    public virtual void Play () {
      if (status != Status.Play) {
        ExSingleton<ExTask>.Instance.Register (m_Update);
      }
      // Play clears the loop flag that Loop sets; subclasses read it to choose between restarting
      // and stopping when they finish.
      loop = false;
      status = Status.Play;
    }

    public virtual void Loop () {
      if (status != Status.Play) {
        ExSingleton<ExTask>.Instance.Register (m_Update);
      }
      loop = true;
      status = Status.Play;
    }
  }
}
