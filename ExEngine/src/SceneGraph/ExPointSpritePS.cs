#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;
using Microsoft.Xna.Framework.Content;
#endregion

namespace ExEngine.SceneGraph
{
  /// <summary>
  /// Field order and offsets must match VertexElements: 12 + 12 + 4 + 4 = 32 bytes. Velocity is fed
  /// to the shader as Normal, and Time as TEXCOORD0.
  /// </summary>
  public struct ExPointSpriteVertex
  {
    /// <summary>
    /// Used both as the vertex stride and to size the vertex buffer, so it must equal the real
    /// struct layout.
    /// </summary>
    public const int SizeInBytes = 32;

    public Vector3 Position;
    public Vector3 Velocity;
    public Color Random;
    public float Time;

    public static readonly VertexElement[] VertexElements =
        new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3,
                                    VertexElementMethod.Default,
                                    VertexElementUsage.Position, 0),

            new VertexElement(0, 12, VertexElementFormat.Vector3,
                                     VertexElementMethod.Default,
                                     VertexElementUsage.Normal, 0),

            new VertexElement(0, 24, VertexElementFormat.Color,
                                     VertexElementMethod.Default,
                                     VertexElementUsage.Color, 0),

            new VertexElement(0, 28, VertexElementFormat.Single,
                                     VertexElementMethod.Default,
                                     VertexElementUsage.TextureCoordinate, 0),
        };
  }

  /// <summary>
  /// Particles live in a ring over particles[0..userSetMaxParticles). Reading forward from
  /// firstRetiredParticle: retired up to firstActiveParticle, active up to firstFreeParticle, then
  /// free. The active slots from firstNewParticle on are not yet uploaded. One slot always stays
  /// empty, so "full" can be told apart from "empty".
  /// </summary>
  public class ExPointSpritePS : ExParticleSystemNode
  {
    #region Fields
    ExPointSpriteVertex[] particles;

    static VertexDeclaration vertexDeclaration;
    #region Properties
    DynamicVertexBuffer vertexBuffer;

    int firstActiveParticle;
    int firstNewParticle;
    int firstFreeParticle;
    int firstRetiredParticle;
    int userSetMaxParticles;

    float currentTime;

    int drawCounter;

    int maxParticles = -1;

    ExParticleSetting particleSetting;
    ExIParticleAffector<ExPointSpriteVertex> affector;




    public float CurrentTime
    {
      get { return currentTime; }
    }

    /// <summary>
    /// Duration and birth rate come only from particleSetting, and are copied in by Initialize.
    /// </summary>
    public override float SystemDuration
    {
      get
      {
        return base.SystemDuration;
      }
      set
      {
        throw new Exception("Please set system duration from ExParticleSetting and call CommitParticleSettingChanges();");
      }
    }

    public override float BirthRate
    {
      get
      {
        return base.BirthRate;
      }
      set
      {
        throw new Exception("Please set birth rate from ExParticleSetting and call CommitParticleSettingChanges();");
      }
    }

    public ExParticleSetting ParticleSetting
    {
      get { return particleSetting; }
    }

    public Texture2D Texture
    {
      get
      {
        return ExUtility.GetParamBySemantic(Effect, "DIFFUSEMAP0").GetValueTexture2D();
      }
      set
      {
        EffectParameter ep = ExUtility.GetParamBySemantic(Effect, "DIFFUSEMAP0");
        ep.SetValue(value);
      }
    }

    public override Effect Effect
    {
      get
      {
        return base.Effect;
      }
      set
      {
        // The texture parameter lives in the effect, so the texture is reloaded after the effect
        // is replaced.
        base.Effect = particleSetting.InitEffect(value);

        this.Texture = ExSingleton<ExContent>.Instance.Load<Texture2D>(particleSetting.TextureName);
      }
    }
    #endregion
    #endregion

    #region Initialization

    public ExPointSpritePS(string name, ExParticleSetting setting) : base(name)
    {
      SetRenderStates(setting);

      // Lazily construct our vertex declaration.
      if (vertexDeclaration == null)
      {
        // Static and shared by every instance. It is built once, from the graphics device current
        // at the first construction.
        vertexDeclaration = new VertexDeclaration(ExSingleton<ExGraphics>.Instance.GraphicsDevice, ExPointSpriteVertex.VertexElements);
      }

      Initialize(setting, true);
    }

    private void SetRenderStates(ExParticleSetting setting)
    {
      SetRenderState(ExRenderState.AlphaBlendEnable, true);

      SourceBlend = setting.SourceBlend;
      DestinationBlend = setting.DestinationBlend;

      SetAlphaTest(CompareFunction.Greater, 0, true);

      SetPointSprite(1024, true);

      SetRenderState(ExRenderState.DepthBufferEnable, true);
      // Particles are hidden by scene depth but write no depth, so they never occlude each other.
      SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
    }


    /// <summary>
    /// This allows the game component to verify it has been constructed
    /// correctly, based on changeable settings.
    /// </summary>
    private void Initialize(ExParticleSetting setting, bool newCopy)
    {
      Emitter = ExParticleEmitterShape.Create(setting.EmitterType);
      this.affector = ExPointSpriteRandomAffector.Instance;

      particleSetting = setting;

      this.systemDuration = setting.SystemDuration;
      this.birthRate = setting.BirthRate;

      this.AttachToEmitter = setting.AttachToEmitter;

      if (newCopy)
      {
        this.Effect = setting.InitEffect();
      }
      else
      {
        this.Effect = setting.InitEffect(Effect);
      }

      this.Texture = ExSingleton<ExContent>.Instance.Load<Texture2D>(setting.TextureName);

      // If we have several particle systems, the contents of the vertex
      // buffer will be changing as we move from one effect to the next.
      // In order to avoid the modifications overlapping, we must create
      // our buffer with a NoOverwrite flag, which tells the graphics card
      // not to just stop rendering and update the contents when we change
      // the VB.
      if (maxParticles != setting.MaxParticles)
      {
        maxParticles = setting.MaxParticles;

        particles = new ExPointSpriteVertex[setting.MaxParticles];
        int i = ExPointSpriteVertex.SizeInBytes * particles.Length;

        userSetMaxParticles = particles.Length;

        vertexBuffer = new DynamicVertexBuffer(ExSingleton<ExGraphics>.Instance.GraphicsDevice, i, BufferUsage.WriteOnly | BufferUsage.Points);
      }
    }

    public override void CommitChanges()
    {
      CommitParticleSettingChanges();
    }

    public void CommitParticleSettingChanges()
    {
      // Stops the system before the settings are reapplied. newCopy false makes Initialize re-init
      // the existing effect rather than create one.
      Stop();

      SetRenderStates(particleSetting);

      // this process is slow, since max particles and texture will changed simultaneously, never change texture unless you're pretty sure what you are doing.
      Initialize(particleSetting, false);
    }

    #endregion

    #region Update and Draw
    public override void Apply(GameTime gameTime, ExSceneGraphFunctor func)
    {
      func.Apply(gameTime, this);
    }

    /// <summary>
    /// Updates the particle system.
    /// </summary>
    protected override void UpdateSystem(GameTime gameTime)
    {
      float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

      currentTime += dt;

      // Retire runs before free. A particle retired this frame has age 0, so it cannot be freed in
      // the same pass.
      RetireActiveParticles();
      FreeRetiredParticles();

      // If we let our timer go on increasing for ever, it would eventually
      // run out of floating point precision, at which point the particles
      // would render incorrectly. An easy way to prevent this is to notice
      // that the time value doesn't matter when no particles are being drawn,
      // so we can reset it back to zero any time the active queue is empty.

      if (firstActiveParticle == firstFreeParticle)
      {
        currentTime = 0;
      }

      // Retired particles store drawCounter stamps, so the counter may restart only when the
      // retired region is empty.
      if (firstRetiredParticle == firstActiveParticle)
      {
        drawCounter = 0;
      }

    }


    /// <summary>
    /// Helper for checking when active particles have reached the end of
    /// their life. It moves old particles from the active area of the queue
    /// to the retired section.
    /// </summary>
    void RetireActiveParticles()
    {
      while (firstActiveParticle != firstNewParticle)
      {
        // Is this particle old enough to retire?
        float particleAge = currentTime - particles[firstActiveParticle].Time;

        // Particles are added in birth order, so the first one still younger than Duration ends
        // the scan.
        if (particleAge < particleSetting.Duration)
          break;

        // Remember the time at which we retired this particle.
        particles[firstActiveParticle].Time = drawCounter;

        // Move the particle from the active to the retired queue.
        firstActiveParticle++;

        if (firstActiveParticle >= userSetMaxParticles)
          firstActiveParticle = 0;
      }
    }


    /// <summary>
    /// Helper for checking when retired particles have been kept around long
    /// enough that we can be sure the GPU is no longer using them. It moves
    /// old particles from the retired area of the queue to the free section.
    /// </summary>
    void FreeRetiredParticles()
    {
      while (firstRetiredParticle != firstActiveParticle)
      {
        // Has this particle been unused long enough that
        // the GPU is sure to be finished with it?
        int age = drawCounter - (int)particles[firstRetiredParticle].Time;

        // The GPU is never supposed to get more than 2 frames behind the CPU.
        // We add 1 to that, just to be safe in case of buggy drivers that
        // might bend the rules and let the GPU get further behind.
        if (age < 3)
          break;

        // Move the particle from the retired to the free queue.
        firstRetiredParticle++;

        if (firstRetiredParticle >= userSetMaxParticles)
          firstRetiredParticle = 0;
      }
    }


    /// <summary>
    /// Adds a new particle to the system.
    /// </summary>
    protected override bool AddParticle(Vector3 emitterPosition, Vector3 emitterVelocity)
    {
      // Figure out where in the circular queue to allocate the new particle.
      int nextFreeParticle = firstFreeParticle + 1;

      if (nextFreeParticle >= userSetMaxParticles)
        nextFreeParticle = 0;

      // If there are no free particles, we just have to give up.
      if (nextFreeParticle == firstRetiredParticle)
        return false;

      // 此时pos处于当前坐标系中，已超出粒子发射口范围，所以差值时时需要旋转下
      Vector3 pos = Vector3.Transform(GetNextLocation() * GetLocalScale(), GetLocalRotate()) + emitterPosition;

      // The birth time is currentTime, which the retire check later compares against Duration.
      affector.Initialize(ref particles[firstFreeParticle], particleSetting,
        pos, emitterPosition, emitterVelocity, currentTime);

      // Move the particle from the free to the active queue.
      firstFreeParticle = nextFreeParticle;

      return true;
    }


    /// <summary>
    /// Draws particles.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {
      GraphicsDevice device = ExSingleton<ExGraphics>.Instance.GraphicsDevice;

      // If there are any particles waiting in the newly added queue,
      // we'd better upload them to the GPU ready for drawing.
      if (vertexBuffer.IsContentLost)
        vertexBuffer.SetData<ExPointSpriteVertex>(particles);


      // New particles are uploaded before drawing, so they appear in the same frame they were
      // added.
      if (firstNewParticle != firstFreeParticle)
        AddNewParticlesToVertexBuffer();


      if (firstActiveParticle != firstFreeParticle)
      {
        device.Vertices[0].SetSource(vertexBuffer, 0, ExPointSpriteVertex.SizeInBytes);
        device.VertexDeclaration = vertexDeclaration;

        // Example with 100 slots, active at 90 and free at 10: draw 90..99 (10 points), then 0..9.
        if (firstActiveParticle < firstFreeParticle)
        {
          // If the active particles are all in one consecutive range,
          // we can draw them all in a single call.
          device.DrawPrimitives(PrimitiveType.PointList, firstActiveParticle,
            firstFreeParticle - firstActiveParticle);
        }
        else
        {
          // If the active particle range wraps past the end of the queue
          // back to the start, we must split them over two draw calls.
          device.DrawPrimitives(PrimitiveType.PointList, firstActiveParticle,
            userSetMaxParticles - firstActiveParticle);

          if (firstFreeParticle > 0)
          {
            device.DrawPrimitives(PrimitiveType.PointList, 0, firstFreeParticle);
          }
        }
      }

      // Advances on every Draw, even when nothing is drawn, because retired particles age by this
      // count.
      drawCounter++;
    }


    /// <summary>
    /// Helper for uploading new particles from our managed
    /// array to the GPU vertex buffer.
    /// </summary>
    void AddNewParticlesToVertexBuffer()
    {
      int stride = ExPointSpriteVertex.SizeInBytes;

      if (firstNewParticle < firstFreeParticle)
      {
        // If the new particles are all in one consecutive range,
        // we can upload them all in a single call.
        vertexBuffer.SetData(firstNewParticle * stride, particles,
                             firstNewParticle,
                             firstFreeParticle - firstNewParticle,
                             stride, SetDataOptions.NoOverwrite);
      }
      else
      {
        // If the new particle range wraps past the end of the queue
        // back to the start, we must split them over two upload calls.
        vertexBuffer.SetData(firstNewParticle * stride, particles,
                             firstNewParticle,
                             userSetMaxParticles - firstNewParticle,
                             stride, SetDataOptions.NoOverwrite);

        if (firstFreeParticle > 0)
        {
          vertexBuffer.SetData(0, particles, 0, firstFreeParticle,
                               stride, SetDataOptions.NoOverwrite);
        }
      }

      // Move the particles we just uploaded from the new to the active queue.
      firstNewParticle = firstFreeParticle;
    }

    #endregion

    protected override void BeginSystem(float elapsedTime)
    {
      // An elapsed time of 0 starts from an empty ring.
      if (elapsedTime == 0.0f)
      {
        firstActiveParticle = 0;
        firstNewParticle = 0;
        firstFreeParticle = 0;
        firstRetiredParticle = 0;
      }

      // Assumes 60 draws per second. For example, 2 seconds of prewarm gives 120.
      drawCounter = (int)(elapsedTime * 60.0f);

      // Allow the fake let time run simulation properly
      float time = elapsedTime;
      if (time > 0.0f)
      {
        Vector3 lastPosition = GetLocalTranslate();

        // Prewarm emits particles, stepping the clock 0.016 per particle and the budget by
        // BirthRate. It stops early once the ring is full.
        while (time > 0.0f)
        {
          if (AddParticle(lastPosition, Vector3.Zero) == false)
            break;

          currentTime += 0.016f;
          time -= BirthRate;
        }
      }

      // The clock ends at elapsedTime, whatever the stepped value reached.
      currentTime = elapsedTime;
    }

    protected override void EndSystem()
    {
      firstActiveParticle = 0;
      firstNewParticle = 0;
      firstFreeParticle = 0;
      firstRetiredParticle = 0;

      this.currentTime = 0.0f;
      this.drawCounter = 0;

      systemDuration = particleSetting.SystemDuration;
    }

    protected override Vector3 GetNextLocation()
    {
      if (AttachToEmitter == false)
      {
        // Unless attached to the emitter, the location is moved into the parent's world space, so
        // Parent must be set.
        return Vector3.Transform(Emitter.GetNextLocation(firstNewParticle), Parent.GetWorldTransform());
      }
      else
      {
        return Emitter.GetNextLocation(firstNewParticle);
      }
    }

    public override void SetMaxParticles(int num)
    {
      // Clamped to the allocated array. It only shortens the wrap point and never grows storage.
      userSetMaxParticles = num;
      if (userSetMaxParticles > particles.Length)
        userSetMaxParticles = particles.Length;
      if (firstActiveParticle >= userSetMaxParticles || firstNewParticle >= userSetMaxParticles ||
          firstFreeParticle >= userSetMaxParticles || firstRetiredParticle >= userSetMaxParticles)
      {
        firstActiveParticle = 0;
        firstNewParticle = 0;
        firstFreeParticle = 0;
        firstRetiredParticle = 0;
      }
    }

  }}
