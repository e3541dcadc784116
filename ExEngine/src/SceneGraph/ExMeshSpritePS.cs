using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;
using ExEngine.Helper;

namespace ExEngine.SceneGraph
{
    public class ExMeshSpritePS : ExParticleSystemNode
    {
        private ExMeshSpriteVertex[] particles;
        static VertexDeclaration vertexDeclaration;
        private DynamicVertexBuffer vertexBuffer;
        private DynamicIndexBuffer indexBuffer;
        private int[] indices;
        /// <summary>
        /// The four ring indices split the vertex array into active, new, free and retired runs;
        /// each advances only forward and wraps to zero at userSetMaxParticles.
        /// </summary>
        private int firstActiveParticle;
        private int firstNewParticle;
        private int firstFreeParticle;
        private int firstRetiredParticle;
        /// <summary>
        /// Starts at -1 so the first Initialize always differs from any setting and allocates the
        /// arrays and buffers.
        /// </summary>
        private int maxParticles = -1; // the max number of particle setting; 

        // store maxParticles sets by user;
        private int userSetMaxParticles;
        private float currentTime;
        private int drawCounter;

        private ExParticleSetting particleSetting;

        public float CurrentTime
        {
            get
            {
                return currentTime;
            }
        }

        private ExIParticleAffector<ExMeshSpriteVertex> affector;

        public override float SystemDuration
        {
            get
            {
                return base.SystemDuration;
            }
            set
            {
                // Duration is owned by ExParticleSetting so that Initialize can rebuild the
                // buffers consistently; a direct set always throws.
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
            get
            {
                return particleSetting;
            }
        }

        /// <summary>
        /// texture 
        /// </summary>
        public Texture2D Texture
        {
            get
            {
                return ExUtility.GetParamBySemantic(Effect, "DIFFUSEMAP0").GetValueTexture2D();
            }

            set
            {
                EffectParameter texParam = ExUtility.GetParamBySemantic(Effect, "DIFFUSEMAP0");
                texParam.SetValue(value);
            }
        }

        /// <summary>
        /// effect; texture is set;
        /// </summary>
        public override Effect Effect
        {
            get
            {
                return base.Effect;
            }
            set
            {
                base.Effect = particleSetting.InitEffect(value);
                Texture = ExSingleton<ExContent>.Instance
                    .Load<Texture2D>(particleSetting.TextureName);
            }
        }

        /// <summary>
        /// create a greatly fast particle system 
        /// </summary>
        /// <param name="setting"></param>
        public ExMeshSpritePS(string name, ExParticleSetting setting)
            : base(name)
        {
            // Render states are set before Initialize so the effect and texture load into a node
            // whose blending is already configured.
            SetRenderStates(setting);

            // The vertex declaration is static and shared by every instance, so it is created only
            // by the first constructor call.
            if (vertexDeclaration == null)
            {
                vertexDeclaration = new VertexDeclaration(
                    ExSingleton<ExGraphics>.Instance.GraphicsDevice,
                    ExMeshSpriteVertex.VertexElements);
            }
            // True selects a fresh effect from the setting rather than reinitialising the current
            // one.
            Initialize(setting, true);
        }

        private void SetRenderStates(ExParticleSetting setting)
        {
            //set alpha blend;
            SetRenderState(ExRenderState.AlphaBlendEnable, true);
            //set source blend;
            SourceBlend = setting.SourceBlend;
            //set destination blend;
            DestinationBlend = setting.DestinationBlend;
            //Configure the alpha test, so that pixels with
            //a low alpha value are rejected. This ensures
            //the particles are drawn in the correct order,
            //regardless of whether or not we set z writes.
            SetAlphaTest(CompareFunction.Greater, 0, true);
            SetRenderState(ExRenderState.DepthBufferEnable, true);
            SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            SetRenderState(ExRenderState.DoubleSided, true);
        }

        private void Initialize(ExParticleSetting setting, bool newCopy)
        {
            Emitter = ExParticleEmitterShape.Create(setting.EmitterType);
            affector = ExMeshSpriteRandomAffector.Instance;

            particleSetting = setting;
            this.systemDuration = setting.SystemDuration;
            this.birthRate = setting.BirthRate;
            AttachToEmitter = setting.AttachToEmitter;

            // for new copy of ExParticleSystemNode
            if (newCopy)
                Effect = setting.InitEffect();
            else
                Effect = setting.InitEffect(Effect);
            Effect.CurrentTechnique = Effect.Techniques["BillboardParticle"];

            //Read the texture from file.
            Texture = ExSingleton<ExContent>.Instance
                .Load<Texture2D>(setting.TextureName);

            // Buffers are rebuilt only when the particle count changes; a commit with the same
            // count keeps the existing arrays and GPU buffers.
            if (this.maxParticles != setting.MaxParticles)
            {
                this.maxParticles = setting.MaxParticles;
                // Each particle is a camera-facing quad of four vertices, so the array holds
                // MaxParticles * 4 entries and every ring index below counts vertices, not
                // particles.
                particles = new ExMeshSpriteVertex[setting.MaxParticles * 4];
                this.userSetMaxParticles = particles.Length;

                // Corners 0..3 get UVs (0,0), (1,0), (0,1), (1,1); these never change, so
                // AddParticle rewrites only position, velocity, random and time.
                SetTextureCoordinate();

                InitializeBuffers();
            }
        }

        private void SetTextureCoordinate()
        {
            for (int i = 0; i < maxParticles; i++)
            {
                particles[4 * i + 0].TexCoord = Vector2.Zero;
                particles[4 * i + 1].TexCoord = Vector2.UnitX;
                particles[4 * i + 2].TexCoord = Vector2.UnitY;
                particles[4 * i + 3].TexCoord = Vector2.One;
            }
        }

        private void InitializeBuffers()
        {
            // 40 is the vertex stride in bytes used by Draw and the upload code, so this value is
            // a byte size, not a vertex count; for 100 particles it is 16000.
            int vertexCount = 40 * this.maxParticles * 4;
            // vertex buffer: write-only, dynamic;
            vertexBuffer = new DynamicVertexBuffer(
                ExSingleton<ExGraphics>.Instance.GraphicsDevice,
                vertexCount,
                BufferUsage.WriteOnly | BufferUsage.Points);

            //make index array;
            indices = new int[this.maxParticles * 6];

            for (int i = 0; i < this.maxParticles; i++)
            {
                indices[i * 6 + 0] = (i * 4 + 0);
                indices[i * 6 + 1] = (i * 4 + 1);
                indices[i * 6 + 2] = (i * 4 + 2);

                // Second triangle is (1, 3, 2) of the quad; the winding differs from the first,
                // which is acceptable because DoubleSided is enabled.
                indices[i * 6 + 3] = (1 + i * 4 + 0);
                indices[i * 6 + 4] = (1 + i * 4 + 2);
                indices[i * 6 + 5] = (1 + i * 4 + 1);
            }

            //index buffer: dynamic, write-only;
            indexBuffer = new DynamicIndexBuffer(ExSingleton<ExGraphics>.Instance.GraphicsDevice,
                typeof(int), indices.Length, BufferUsage.WriteOnly);

            //set indices value;
            indexBuffer.SetData(indices);
        }

        public override void CommitChanges()
        {
            CommitParticleSettingChanges();
        }

        ///<summary>
        /// commit changes of particle setting to let them carry on;
        /// </summary>
        public void CommitParticleSettingChanges()
        {
            // Stopping first resets the ring indices through EndSystem before the array may be
            // reallocated for a new size.
            this.Stop();
            SetRenderStates(this.particleSetting);
            this.Initialize(this.particleSetting, false);
        }

        public override void Apply(GameTime gameTime, ExSceneGraphFunctor func)
        {
            func.Apply(gameTime, this);
        }

        protected override void UpdateSystem(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            currentTime += elapsedTime;

            // Retire runs before free so particles retired this frame start their three-frame wait
            // from the current draw counter.
            RetireActiveParticles();
            FreeRetiredParticles();

            // If we let our timer go on increasing for ever,
            // it would eventually run out of floating point
            // precision, at which point the particles would
            // render incorrectly. An easy way to prevent this
            // is to notice that the time value doesn't matter
            // when no particles are being drawn, so we can reset
            // it back to zero any time the active queue is empty.

            if (firstActiveParticle == firstFreeParticle)
                currentTime = 0;

            // Once nothing is retired, no ages are pending, so the counter can restart without
            // affecting any comparison.
            if (firstRetiredParticle == firstActiveParticle)
                drawCounter = 0;
        }

        /// <summary>
        /// move particles from active queue to retired queue;
        /// </summary>
        private void RetireActiveParticles()
        {
            while (firstActiveParticle != firstNewParticle)
            {
                // Is this particle old enough to retire?
                float particleDuration = this.currentTime - particles[firstActiveParticle].Time;

                // The active queue is in birth order, so the first particle still alive means all
                // later ones are alive too.
                if (particleDuration < particleSetting.Duration)
                    break;

                // Remember the time at which we retired this particle.
                particles[firstActiveParticle].Time = drawCounter;

                // Move the particle from the active to the retired queue.
                firstActiveParticle++;

                // Advancing one vertex at a time across a quad is consistent because all four
                // vertices share the same Time.
                if (firstActiveParticle >= userSetMaxParticles)
                    firstActiveParticle = 0;
            }
        }

        /// <summary>
        /// free retired particles to free queue;
        /// </summary>
        private void FreeRetiredParticles()
        {
            while (firstRetiredParticle != firstActiveParticle)
            {
                // Has this particle been unused long enough that
                // the graphics card should have finished drawing it?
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

        protected override bool AddParticle(Vector3 emitterPosition, Vector3 emitterVelocity)
        {
            // Figure out where in the circular queue to allocate the new particle.
            int nextFreeParticle = firstFreeParticle + 4;

            if (nextFreeParticle >= userSetMaxParticles)
                nextFreeParticle = 0;

            // If there are no free particles, we just have to give up.
            if (nextFreeParticle == firstRetiredParticle)
                return false;

            Vector3 startPosition =
                Vector3.Transform(GetNextLocation() * GetLocalScale(), GetLocalRotate()) + emitterPosition;
            
            affector.Initialize(ref particles[firstFreeParticle], particleSetting, startPosition, 
                emitterPosition, emitterVelocity, currentTime);

            // The affector fills only the first vertex; the other three corners must be copied
            // before the index moves on, or they keep stale data.
            CopyParticleData();

            // Use the particle.
            // Now that we have set up the vertex, move on to the next free particle slot.
            firstFreeParticle = nextFreeParticle;
            return true;
        }

        private void CopyParticleData()
        {
            for (int i = 1; i < 4; i++)
            {
                particles[firstFreeParticle + i].Position = particles[firstFreeParticle].Position;
                particles[firstFreeParticle + i].Random = particles[firstFreeParticle].Random;
                particles[firstFreeParticle + i].Time = particles[firstFreeParticle].Time;
                particles[firstFreeParticle + i].Velocity = particles[firstFreeParticle].Velocity;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = ExSingleton<ExGraphics>.Instance.GraphicsDevice;

            // A lost dynamic buffer is refilled from the whole managed array, which still holds
            // every live vertex.
            if (vertexBuffer.IsContentLost)
            {
                vertexBuffer.SetData(particles);
            }

            if (indexBuffer.IsContentLost)
            {
                indexBuffer.SetData(indices);
            }

            // If there are any particles waiting in the newly added queue,
            // we'd better upload them to the GPU ready for drawing.
            if (firstNewParticle != firstFreeParticle)
            {
                AddNewParticlesToVertexBuffer();
            }

            // If there are any active particles, draw them now!
            if (firstActiveParticle != firstFreeParticle)
            {
                //Tell the GPU to read from our vertex buffer.
                device.Vertices[0].SetSource(vertexBuffer, 0, 40);
                device.VertexDeclaration = vertexDeclaration;

                //Tell the GPU to get the indexes from the index buffer.
                device.Indices = indexBuffer;

                // If the active particles are all in one consecutive range,
                // we can draw them all in a single call.
                if (firstActiveParticle < firstFreeParticle)
                {
                    // Arguments are counted in vertices; the start index is the quad offset times
                    // six, and two triangles per quad give vertex count / 2 primitives.
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0,
                        firstActiveParticle, firstFreeParticle - firstActiveParticle,
                        firstActiveParticle * 6 / 4, (firstFreeParticle - firstActiveParticle) / 2);
                }
                else
                {
                    // A wrapped active range takes two draws: from the active index to the ring
                    // end, then from zero to the free index.
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0,
                        firstActiveParticle, userSetMaxParticles - firstActiveParticle,
                        firstActiveParticle * 6 / 4, (this.userSetMaxParticles - firstActiveParticle) / 2);

                    if (firstFreeParticle > 0)
                    {
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0,
                            0, firstFreeParticle,
                            0, firstFreeParticle / 2);
                    }
                }
            }

            // Increment the draw counter. We use this to determine when it is
            // safe to reuse old particles.
            drawCounter++;
        }

        /// <summary>
        /// Helper for uploading new particles from our managed
        /// array to the GPU vertex buffer.
        /// </summary>
        void AddNewParticlesToVertexBuffer()
        {
            // Must match the byte stride given to SetSource in Draw.
            int stride = 40;
            if (firstNewParticle < firstFreeParticle)
            {
                // NoOverwrite is valid only because these slots were retired at least three frames
                // ago and the GPU no longer reads them.
                vertexBuffer.SetData(firstNewParticle * stride, particles, firstNewParticle,
                    firstFreeParticle - firstNewParticle, stride, SetDataOptions.NoOverwrite);
            }
            else
            {
                // Upload the part of the array at the end;
                vertexBuffer.SetData(firstNewParticle * stride, particles, firstNewParticle,
                    userSetMaxParticles - firstNewParticle, stride, SetDataOptions.NoOverwrite);

                // If there are some particles at the start of the array, upload those as well.
                if (firstFreeParticle > 0)
                {
                    vertexBuffer.SetData(0, particles, 0, firstFreeParticle, stride,
                        SetDataOptions.NoOverwrite);
                }
            }

            // Move the particles we just uploaded from the new to the active queue.
            this.firstNewParticle = this.firstFreeParticle;
        }

        protected override void BeginSystem(float elapsedTime)
        {
            // Zero elapsed time marks a fresh start, so the rings are cleared; otherwise the
            // system is prewarmed by elapsedTime seconds.
            if (elapsedTime == 0)
            {
                this.firstActiveParticle = 0;
                this.firstNewParticle = 0;
                this.firstFreeParticle = 0;
                this.firstRetiredParticle = 0;
            }

            // Assumes 60 draws per second so that prewarmed particles age as if that many frames
            // had passed.
            this.drawCounter = (int)(elapsedTime * 60f);

            float timeToSpend = elapsedTime;

            if (timeToSpend > 0)
            {
                Vector3 pos = GetNextLocation();

                // One particle is spawned per BirthRate seconds of prewarm and stops early when
                // the ring fills; a BirthRate of zero or less would never end the loop unless the
                // ring fills.
                while (timeToSpend > 0)
                {
                    if (!AddParticle(pos, Vector3.Zero))
                        break;

                    currentTime += 0.016f;

                    timeToSpend -= BirthRate;
                }
            }

            // The clock is set to the full prewarm time, overriding the 0.016 steps taken while
            // spawning.
            currentTime = elapsedTime;
        }

        protected override void EndSystem()
        {
            this.firstActiveParticle = 0;
            this.firstNewParticle = 0;
            this.firstFreeParticle = 0;
            this.firstRetiredParticle = 0;
            this.currentTime = 0;
            this.drawCounter = 0;

            // restore build-in duration;
            systemDuration = particleSetting.SystemDuration;
        }

        protected override Vector3 GetNextLocation()
        {
            if (!AttachToEmitter)
            {
                // Unattached emitters bake the parent's world transform into positions at spawn,
                // so later movement of the parent leaves those particles behind.
                return Vector3.Transform(Emitter.GetNextLocation(firstNewParticle), Parent.GetWorldTransform());
            }
            else
            {
                return Emitter.GetNextLocation(firstNewParticle);
            }
        }

        /// <summary>
        /// max particles limit to ParticleS;
        /// </summary>
        /// <param name="num"></param>
        public override void SetMaxParticles(int num)
        {
            // Requests above the allocated size are clamped; the ring is never resized here.
            userSetMaxParticles = num * 4; // one particle equals to 4 vertics; 

            if (userSetMaxParticles > particles.Length)
                userSetMaxParticles = particles.Length;
        }
    }
}
