using System;
using Microsoft.Xna.Framework.Audio;
using ExEngine;

namespace ExEngine
{
  /// <summary>
  /// Sound
  /// </summary>
  public class ExSound : ExSingleton<ExSound>
  {
    #region Field
    private AudioEngine m_AudioEngine;
    private WaveBank m_WaveBank;
    private SoundBank m_SoundBank;
    private ExSoundFadingStruct m_SoundFading;
    private ExLerpSingle m_SoundFadeInv;
    private ExTask.TASK m_Udpate;
    #endregion

    #region Property
    /// <summary>
    /// Sound engine
    /// </summary>
    public AudioEngine AudioEngine
    {
      get { return m_AudioEngine; }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// All three banks are null until Init, so the bank-based methods fail before it is called.
    /// </summary>
    public ExSound()
    {
      ExLogger.Instance.Log("ExSound()");
      m_AudioEngine = null;
      m_WaveBank = null;
      m_SoundBank = null;
      m_SoundFadeInv = new ExLerpSingle(SetVolume, 2, 0, 100);
      m_Udpate = new ExTask.TASK(Update);
    }
    #endregion
    
    #region methods

    /// <summary>
    /// Init
    /// </summary>
    /// <param name="xgsFile"></param>
    /// <param name="xwbFile"></param>
    /// <param name="xsbFile"></param>
    public void Init(string xgsFile, string xwbFile, string xsbFile)
    {
      // The engine is created first because both banks take it. Registering Update keeps
      // AudioEngine.Update running each frame, which XACT needs for cues to advance.
      m_AudioEngine = new AudioEngine(xgsFile);
      m_WaveBank = new WaveBank(m_AudioEngine, xwbFile);
      m_SoundBank = new SoundBank(m_AudioEngine, xsbFile);
      ExTask.Instance.Register(m_Udpate);
    }

    /// <summary>
    /// Update with argument 
    /// </summary>
    /// <param name="time"></param>
    public ExTask.ReturnType Update(Microsoft.Xna.Framework.GameTime time)
    {
      m_AudioEngine.Update();
      // Continue keeps the task registered.
      return ExTask.ReturnType.Continue;
    }

    private void SetVolume(float vol)
    {
      // Writes the variable named in the most recent FadingVariable call, on that call's cue.
      m_SoundFading.sound.SetVariable(m_SoundFading.variableName, vol);
    }

    /// <summary>
    /// Get a cue from sound bank by name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public Cue GetCue(String name)
    {
      return m_SoundBank.GetCue(name);
    }

    /// <summary>
    /// Play cue by name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public void PlayCue(String name)
    {
      // Fire-and-forget: no Cue is returned, so a sound started here cannot be faded. Use GetCue
      // for that.
      m_SoundBank.PlayCue(name);
    }

    /// <summary>
    /// Set dsp factors, fi pitch, volume, distortion for a cue 
    /// </summary>
    /// <param name="sound"></param>
    /// <param name="variableName"></param>
    /// <param name="value"></param>
    public void SetVariable(Cue sound, String variableName, float value)
    {
      sound.SetVariable(variableName, value);
    }

    /// <summary>
    /// Get dsp factors, fi pitch, volume, distortion for a cue 
    /// </summary>
    /// <param name="sound"></param>
    /// <param name="variableName"></param>
    /// <returns></returns>
    public float GetVariable(Cue sound, String variableName)
    {
      return sound.GetVariable(variableName);
    }

    /// <summary>
    /// Fading the dps factors for a cue besides the basic play/stop controls
    /// </summary>
    /// <param name="snd"></param>
    /// <param name="variableName"></param>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <param name="duration"></param>
    /// <param name="fadeIn"></param>
    public void FadingVariable(Cue snd, String variableName, float min, float max,
      float duration, Boolean fadeIn)
    {
      // Only one fade is tracked, so a new call replaces the previous cue. A fade-in runs from min
      // to max, and a fade-out from max to min.
      m_SoundFading = new ExSoundFadingStruct(snd, variableName, min, max, duration, fadeIn);
      m_SoundFadeInv.Time = duration;
      if (fadeIn)
      {
        m_SoundFadeInv.Start = min;
        m_SoundFadeInv.End = max;
      }
      else if (!fadeIn)
      {
        m_SoundFadeInv.Start = max;
        m_SoundFadeInv.End = min;
      }
      m_SoundFadeInv.Play();
    }

    #endregion
  }

}
