/*
 * Wraps the engine's interval types so that playing one also hooks its m_Update into the ExTask
 * singleton through RegisterInfinite, and stopping it unhooks it. Each class repeats the same
 * pattern: Play registers only when the interval is not already playing, and Stop unregisters only
 * when it is playing. This keeps each m_Update registered at most once across repeated Play or
 * Stop calls. The status checks run before the base call, because the base Play and Stop are what
 * change status.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine;

namespace GarteRio
{
	/// <summary>
	/// Sequence that registers its own update with ExTask while playing.
	/// </summary>
	internal class SequenceInf : ExSequence
	{
		public SequenceInf()
			: base()
		{
		}

		public SequenceInf( params ExInterval[] list )
			: base( list )
		{
		}
		
		/// <summary>
		/// Registers first, then lets the base class switch status to Play; calling Play again
		/// while playing skips a second registration.
		/// </summary>
		public override void Play()
		{
			if ( status != ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.RegisterInfinite( m_Update );
			}

			base.Play();
		}

		/// <summary>
		/// Unregisters only when it was playing, so Stop on an idle interval leaves the task list
		/// untouched.
		/// </summary>
		public override void Stop()
		{
			if ( status == ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.UnRegisterInfinite( m_Update );
			}

			base.Stop();
		}
	}

	/// <summary>
	/// Parallel group with the same register-on-play, unregister-on-stop handling.
	/// </summary>
	internal class ParallelInf : ExParallel
	{
		public ParallelInf()
			: base()
		{
		}

		public ParallelInf( params ExInterval[] list )
			: base( list )
		{
		}

		public override void Play()
		{
			if ( status != ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.RegisterInfinite( m_Update );
			}

			base.Play();
		}

		public override void Stop()
		{
			if ( status == ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.UnRegisterInfinite( m_Update );
			}

			base.Stop();
		}
	}
	
	/// <summary>
	/// Timed wait that drives itself through ExTask while playing.
	/// </summary>
	internal class WaitInf : ExWaitInterval
	{
		public WaitInf( double time ) : base( time )
		{
		}
		
		public override void Play()
		{
			if ( status != ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.RegisterInfinite( m_Update );
			}

			base.Play();
		}

		public override void Stop()
		{
			if ( status == ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.UnRegisterInfinite( m_Update );
			}

			base.Stop();
		}
	}
	
	/// <summary>
	/// Function interval that registers with ExTask on Play and unregisters on Stop.
	/// </summary>
	internal class FuncInf : ExFuncInterval
	{
		public FuncInf( Action action ) : base( action ) { }
		
		public override void Play()
		{
			if ( status != ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.RegisterInfinite( m_Update );
			}

			base.Play();
		}

		public override void Stop()
		{
			if ( status == ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.UnRegisterInfinite( m_Update );
			}

			base.Stop();
		}
	}

	/// <summary>
	/// Variant that stores one argument and passes it to the action.
	/// </summary>
	internal class FuncInf<T> : ExFuncInterval<T>
	{
		public FuncInf( Action<T> action, T arg ) : base( action, arg ) { }
		
		public override void Play()
		{
			if ( status != ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.RegisterInfinite( m_Update );
			}

			base.Play();
		}

		public override void Stop()
		{
			if ( status == ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.UnRegisterInfinite( m_Update );
			}

			base.Stop();
		}
	}

	/// <summary>
	/// Float interpolation over time from start to end, fed to the action, with the same ExTask
	/// hookup.
	/// </summary>
	internal class LerpSingleInf : ExLerpSingle
	{
		public LerpSingleInf( Action<float> action, float time, float start, float end ) : base( action, time, start, end ) { }
		
		public override void Play()
		{
			if ( status != ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.RegisterInfinite( m_Update );
			}

			base.Play();
		}

		public override void Stop()
		{
			if ( status == ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.UnRegisterInfinite( m_Update );
			}

			base.Stop();
		}
	}
	
	/// <summary>
	/// Generic interval handing the action the start and end values plus a float, driven through
	/// ExTask while playing.
	/// </summary>
	internal class GenInf<T> : ExGenInterval<T>
	{
		public GenInf( Action<T, T, float> action, float time, T start, T end ) : base( action, time, start, end ) { }
		
		public override void Play()
		{
			if ( status != ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.RegisterInfinite( m_Update );
			}

			base.Play();
		}

		public override void Stop()
		{
			if ( status == ExInterval.Status.Play )
			{
				ExSingleton<ExTask>.Instance.UnRegisterInfinite( m_Update );
			}

			base.Stop();
		}
	}
}
