/*
 * Renders a four-layer parallax backdrop under a scene node that stays hidden until GameStart, and
 * animates the layers' colour, the clear colour and the texture in response to game messages. The
 * constructor must run its steps in order: textures load before the layers that read them, and the
 * handler delegates are bound before the colour lerps that take them. GameStart shows the node,
 * registers a per-frame task and subscribes to messages, and GameEnd undoes all three. Each frame
 * the task asks for the ship position, which drives the layers' Z offsets, and turns each layer
 * towards the scaled camera position. Every colour handler fades from layer 0's current colour to
 * a target through one shared pair of lerps.
 */
using System;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.Helper;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
	public class Background
	{
	    /// <summary>
	    /// One parallax plane: its card node, its rest position, its last facing vector and its
	    /// RGBA colour scale.
	    /// </summary>
	    public struct Layer
	    {
	        public ExTextureCardNode Card;
	        public Vector3 Center;
	        public Vector3 Direction;
	        public Vector4 Color;
	    }
	    
		/// <summary>
		/// Base tints passed to SetLayerColor, where each layer multiplies them by its
		/// LAYER_COLOR_SCALE entry.
		/// </summary>
		Vector3 LEVEL_COLOR = new Vector3(0.207f, 0.259f, 0.353f);
        Vector3 BOSS_COLOR = new Vector3(1f, 0f, 0f); 
        Vector3 SUSHI_COLOR = new Vector3(1.0f, 0f, 0f); 
        
        /// <summary>
        /// Clear colours given as byte RGB values and written to the shared clear pass.
        /// </summary>
        Color LEVEL_CLEAR_COLOR = new Color(0, 5, 30);
        Color BOSS_CLEAR_COLOR = new Color(30, 5, 0);
        Color SUSHI_CLEAR_COLOR = new Color(30, 5, 0);

        /// <summary>
        /// Per-layer tint multipliers, indexed like layer. Entry 0 is 1, so layer 0's RGB always
        /// equals the last base tint, and the fade handlers rely on that.
        /// </summary>
        float[] LAYER_COLOR_SCALE = { 1f, 0.848f, 0.888f, 0.795f };
        
        const int MAX_LAYER = 4;
        const float FADE_TIME = 1.0f;

        ExNode camera;
        ExNode bgNode;
	    Layer[] layer;
	    Texture2D[] bgTexture;
        Texture2D currBgTexture;
        Texture2D prevBgTexture;
        Vector3 shipPos;
        /// <summary>
        /// Starts non-zero so the first UpdateLayers call applies the Z offsets before any ship
        /// position arrives.
        /// </summary>
        Vector3 shipVec = Vector3.UnitY;
	    
	    // Intervals
	    ExParallel colorFadeInv;
	    ExLerpVector3 colorScaleInv;
	    ExLerpColor clearColorInv;
		/// <summary>
		/// Drives the texture cross-fade; only its X component is used.
		/// </summary>
		ExLerpVector3 textureFadeInv;

		// Messages
	    Action<Vector3> m_actOnShipPos;
	    Action<int> m_OnLevelStart;
        Action m_OnBeginWarning;
        Action m_OnEndWarning; 
        Action m_OnBossStart;
        Action m_OnBossEnd;
        Action m_OnShipDie;
	    Action<Color> m_OnClearColor;
	    Action<Vector3> m_OnColorScale;

	    /// <summary>
	    /// Per-frame task, kept in a field so the same delegate is both registered and
	    /// unregistered.
	    /// </summary>
	    ExTask.TASK m_UpdateData;

	    // Functors
	    ExClearFunctor backgroundClearFunc;

	    // misc
		bool bossStart = false;

		public Background( ExNode root )
		{
			camera = ExSingleton<Camera>.Instance.Cam;

			GrabBackgroundClearFunction();
			LoadTextures();
			CreateRenderGraph( root );
			LoadAction();
			CreateIntervals();
		}

		/// <summary>
		/// Slots follow chapter * 2 for the normal image and chapter * 2 + 1 for the boss image,
		/// which is the layout OnLevelStart indexes into; six slots are filled here.
		/// </summary>
		void LoadTextures()
		{
		    bgTexture = new Texture2D[Game.MAX_CHAPTER * 2];
		    bgTexture[0] = ExSingleton<ExContent>.Instance.Load<Texture2D>( @"Images\Background\chapter1" );
            bgTexture[1] = ExSingleton<ExContent>.Instance.Load<Texture2D>( @"Images\Background\chapter1_boss" );
            bgTexture[2] = ExSingleton<ExContent>.Instance.Load<Texture2D>( @"Images\Background\chapter2" );
            bgTexture[3] = ExSingleton<ExContent>.Instance.Load<Texture2D>( @"Images\Background\chapter2_boss" );
            bgTexture[4] = ExSingleton<ExContent>.Instance.Load<Texture2D>( @"Images\Background\chapter3" );
            bgTexture[5] = ExSingleton<ExContent>.Instance.Load<Texture2D>( @"Images\Background\chapter3_boss" );
		}
		
        void CreateRenderGraph( ExNode root )
		{
            bgNode = new ExNode( "BackgroundNode" );
            bgNode.Hide = true;
            root.AttachChild( bgNode );            

            layer = new Layer[MAX_LAYER];
            // Rest depths; deeper layers shift less as the camera moves, which gives the parallax.
            layer[0].Center = new Vector3(0, 0, -10);
            layer[1].Center = new Vector3(0, 0, -100);
            layer[2].Center = new Vector3(0, 0, -250);
            layer[3].Center = new Vector3(0, 0, -400);

            // Each card spans 1600 units, and dividing by 200 gives UVs from -4 to 4, so the
            // texture repeats 8 times across. Deeper layers scale their UVs slightly, e.g. layer 3
            // runs from -4.04 to 4.04, so their tiles do not line up exactly.
            Vector2 vUpperLeft = new Vector2(-800, -800);
            Vector2 vLowerRight = new Vector2(800, 800);
            float width = 200f, height = 200f;
            Vector2 vUpperLeftUV = new Vector2(vUpperLeft.X / width, vUpperLeft.Y / height);
            Vector2 vLowerRightUV = new Vector2(vLowerRight.X / width, vLowerRight.Y / height);
            layer[0].Card = new ExTextureCardNode("layer0", currBgTexture, vUpperLeft, vLowerRight, layer[0].Center.Z, vUpperLeftUV * 1f, vLowerRightUV * 1f);
            layer[1].Card = new ExTextureCardNode("layer1", currBgTexture, vUpperLeft, vLowerRight, layer[1].Center.Z, vUpperLeftUV * 1.0001f, vLowerRightUV * 1.0001f);
            layer[2].Card = new ExTextureCardNode("layer2", currBgTexture, vUpperLeft, vLowerRight, layer[2].Center.Z, vUpperLeftUV * 1.001f, vLowerRightUV * 1.001f);
            layer[3].Card = new ExTextureCardNode("layer3", currBgTexture, vUpperLeft, vLowerRight, layer[3].Center.Z, vUpperLeftUV * 1.01f, vLowerRightUV * 1.01f);
            ExSingleton<NextGenUtil>.Instance.TagNode(layer[0].Card, RenderTag.Background);
            ExSingleton<NextGenUtil>.Instance.TagNode(layer[1].Card, RenderTag.Background);
            ExSingleton<NextGenUtil>.Instance.TagNode(layer[2].Card, RenderTag.Background);
            ExSingleton<NextGenUtil>.Instance.TagNode(layer[3].Card, RenderTag.Background);
            // Fills every layer's Color before the loop copies it into the cards.
            SetLayerColor(LEVEL_COLOR);
            for (int i = 0; i < layer.Length; ++i)
            {
                layer[i].Card.Effect = ExSingleton<ExContent>.Instance.LoadEffect(@"Shaders\bg", true);

                layer[i].Card.ColorScale = layer[i].Color;
                // With depth testing and depth writing off, the layers are drawn over one another
                // in draw order and blended by alpha.
                layer[i].Card.SetRenderState(ExRenderState.DepthBufferEnable, false);
                layer[i].Card.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
                layer[i].Card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
                bgNode.AttachChild(layer[i].Card);
            }
            // bgTexture[0] becomes both the current and the previous texture, so the first
            // cross-fade starts and ends on the same image.
            currBgTexture = bgTexture[0];
            prevBgTexture = currBgTexture;
            SetLayerCurrTexture(currBgTexture);
            // Applies the initial Z offsets; shipPos is still zero here, which gives the full
            // forward shift.
            UpdateLayerZCoord();
		}
        
		/// <summary>
		/// Binds each handler once. RegisterMessages passes these same instances to Register and
		/// UnRegister, and CreateIntervals hands the colour setters to the lerps.
		/// </summary>
		void LoadAction()
		{
		    m_actOnShipPos = OnShipPos;

		    m_OnLevelStart = OnLevelStart;
		    m_OnBeginWarning = OnBeginWarning;
		    m_OnEndWarning = OnEndWarning;
		    m_OnBossStart = OnBossStart;
		    m_OnBossEnd = OnBossEnd;

		    m_UpdateData = UpdateData;

		    m_OnShipDie = OnShipDie;

            m_OnColorScale = SetLayerColor;
            m_OnClearColor = SetBgClearColor;
		}
        
		void CreateIntervals()
		{
            // The zero endpoints are placeholders: every handler sets Start and End before calling
            // Play. Both fades last 1.0.
            colorScaleInv = new ExLerpVector3(m_OnColorScale, 1.0f, Vector3.Zero, Vector3.Zero);
            clearColorInv = new ExLerpColor(m_OnClearColor, 1.0f, Color.TransparentBlack, Color.TransparentBlack);
	        colorFadeInv = new ExParallel( colorScaleInv, clearColorInv );
	        
		    // Runs from 0 to 1 over 1.3; OnLevelStart resets the factor to 0 before playing it.
		    textureFadeInv = new ExLerpVector3( SetCrossFadeFactor, 1.3f, Vector3.Zero, Vector3.One );
		}



	    // implements
	    public void GameStart()
        {
            bgNode.Hide = false;
            ExSingleton<ExTask>.Instance.Register( m_UpdateData );
            RegisterMessages(true);
        }
        
        public void GameEnd()
        {
            bgNode.Hide = true;
            ExSingleton<ExTask>.Instance.UnRegister( m_UpdateData );
            RegisterMessages(false);
            
            colorFadeInv.Stop();
            // Stopping the fade first keeps a later fade step from overwriting this black.
            backgroundClearFunc.ClearColor = Color.Black;
        }

		ExTask.ReturnType UpdateData( GameTime time )
        {
            ReqShipPos();
            UpdateLayers();
            
            // Continue keeps the task running every frame until GameEnd unregisters it.
            return ExTask.ReturnType.Continue;
        }
        
        void ReqShipPos()
        {
            // Passes OnShipPos as the callback for the reply that carries the ship position.
            ExSingleton<ExMessenger>.Instance.Send( "MSG_REQ_SHIP_POS", m_actOnShipPos );
        }
        
        void UpdateLayers()
        {
            // Dividing by 3 makes the layers turn a third as far as the camera moves.
            Vector3 camPos = camera.GetWorldPosition()/3;
            UpdateLayers(camPos);
        }
        
        void UpdateLayers( Vector3 camPos )
        {
            // shipVec is zero when the ship has not moved since the last report, and then the Z
            // offsets are left as they are.
            if (!ExMathHelper.Equals(shipVec, Vector3.Zero))
            {
                UpdateLayerZCoord();
            }
            
            for ( int i = 0; i < layer.Length; ++i )
            {
                // Points from the layer's rest position towards the camera. X and Y are then
                // mirrored and the card is set to face the negation, so it faces (vx, vy, -vz).
                // E.g. with the camera at the origin and layer 0 at Z -10, v is (0,0,1) and the
                // card faces (0,0,-1).
                Vector3 v = camPos - layer[i].Center;
                v.Normalize();
                v.X = -v.X;
                v.Y = -v.Y;
                layer[i].Direction = v;
                layer[i].Card.SetLocalDirection(-v);
            }
        }
        
        void UpdateLayerZCoord()
        {
            // The closer the ship is to the origin, the further forward each layer moves, and
            // deeper layers move more. With the ship at the origin the ratio is 200, so layer 0
            // goes from -10 to -5 and layer 3 from -400 to -340. At 200 units or more the ratio
            // clamps to 0 and the layers sit at their centres.
            float ratio = 200 - shipPos.Length();
            if (ratio < 0)
            {
                ratio = 0;
            }

            layer[0].Card.SetLocalTranslateZ(layer[0].Center.Z + ratio * 0.025f);
            layer[1].Card.SetLocalTranslateZ(layer[1].Center.Z + ratio * 0.100f);
            layer[2].Card.SetLocalTranslateZ(layer[2].Center.Z + ratio * 0.200f);
            layer[3].Card.SetLocalTranslateZ(layer[3].Center.Z + ratio * 0.300f);
        }

	    /// <summary>
	    /// Layer is a struct, so the caller gets a copy: changing its fields leaves the stored
	    /// layer unchanged, although Card still refers to the same node.
	    /// </summary>
	    public Layer GetLayer( int idx )
	    {
	        return layer[idx];
	    }
        
        /// <summary>
        /// Copies mip level lod of tex into a new texture of that level's size and builds the
        /// copy's own mips. The size halves per level, e.g. 512x512 at lod 3 gives 64x64. The
        /// caller must generate tex's mips first so that the level exists.
        /// </summary>
        Texture2D generateMipmapedTexture(Texture2D tex, int lod)
        {
            int width = (int)(tex.Width * Math.Pow(0.5,lod));
            int height = (int)(tex.Height * Math.Pow(0.5f, lod));
            int count = width * height;
            Color[] colorData = new Color[count];
            tex.LevelOfDetail = lod;
            tex.GetData<Color>(lod, new Rectangle(0, 0, width, height), colorData, 0, count);
            Texture2D texMipmap = ExSingleton<ExGraphics>.Instance.CreateTexture(width, height);
            texMipmap.SetData<Color>(colorData);
            texMipmap.GenerateMipMaps(TextureFilter.Linear);
            texMipmap.LevelOfDetail = lod;
            
            return texMipmap;
        }

        public void SetLayerCurrTexture(Texture2D tex)
        {
            currBgTexture = tex;
            tex.GenerateMipMaps(TextureFilter.Linear);
            for ( int i = 0; i < layer.Length; ++i )
            {
                // Layer i gets level 3 - i, so layer 0, the nearest, gets the coarsest copy and
                // layer 3 gets the full-size one. Each call creates four new textures.
                layer[i].Card.Texture = generateMipmapedTexture(tex, 3-i);
            }
        }

        public void SetLayerPrevTexture(Texture2D tex)
        {
            // Uses the same per-layer levels as SetLayerCurrTexture, but sends them to each card's
            // effect as DiffuseTexture1, the second input of the cross-fade.
            prevBgTexture = tex;
            tex.GenerateMipMaps(TextureFilter.Linear);
            for ( int i = 0; i < layer.Length; ++i )
            {
                layer[i].Card.Effect.Parameters["DiffuseTexture1"].SetValue(generateMipmapedTexture(tex, 3 - i));
            }
        }

        public void SetLayerColor(Vector3 color)
        {
            // Nearer layers are more opaque, with alpha 0.4, 0.3, 0.2 and 0.1. E.g. LEVEL_COLOR on
            // layer 1 gives RGB (0.176, 0.220, 0.299). colorScaleInv also calls this on each step.
            layer[0].Color = new Vector4(color * LAYER_COLOR_SCALE[0], 0.4f);
            layer[1].Color = new Vector4(color * LAYER_COLOR_SCALE[1], 0.3f);
            layer[2].Color = new Vector4(color * LAYER_COLOR_SCALE[2], 0.2f);
            layer[3].Color = new Vector4(color * LAYER_COLOR_SCALE[3], 0.1f);

            for (int i = 0; i < layer.Length; ++i)
            {
                layer[i].Card.ColorScale = layer[i].Color;
            }
        }

        public void SetBgClearColor(Color color)
        {
            // clearColorInv calls this on each step of its fade.
            backgroundClearFunc.ClearColor = color;
        }
        
        public Color GetBgClearColor()
        {
            return backgroundClearFunc.ClearColor;
        }

        void StopAllIntervals()
        {
            // Stopping colorFadeInv stops both colour lerps.
            colorFadeInv.Stop();
            textureFadeInv.Stop();
        }

	    void SetCrossFadeFactor( Vector3 crossFadeFactor )
	    {
	        for ( int i = 0; i < layer.Length; ++i )
	        {
	            // Only X reaches the shader, written as CrossFadeFactor on every card.
	            layer[i].Card.Effect.Parameters["CrossFadeFactor"].SetValue( crossFadeFactor.X );
	        }
	    }

	    void GrabBackgroundClearFunction()
	    {
	        ExFunctionPass pass = ExSingleton<ExFunction>.Instance.FindDrawPass( "groupClear" );
	        // as gives null when the pass's functor is some other type.
	        backgroundClearFunc = pass.Func as ExClearFunctor;
	    }
	    
        void RegisterMessages( bool register )

	    {
	        // true subscribes all six handlers, and false removes the same six.
	        if ( register )
	        {
	            ExSingleton<ExMessenger>.Instance.Register( "MSG_SHIP_DIE", m_OnShipDie );
	            ExSingleton<ExMessenger>.Instance.Register( "MSG_LEVEL_BEGINWARNING", m_OnBeginWarning );
                ExSingleton<ExMessenger>.Instance.Register( "MSG_LEVEL_ENDWARNING", m_OnEndWarning );
                ExSingleton<ExMessenger>.Instance.Register( "MSG_BOSS_START", m_OnBossStart );
                ExSingleton<ExMessenger>.Instance.Register( "MSG_BOSS_END", m_OnBossEnd );

                ExSingleton<ExMessenger>.Instance.Register( "MSG_LEVEL_START", m_OnLevelStart );
	        }
	        else
	        {
	            ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_SHIP_DIE", m_OnShipDie );
	            ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_LEVEL_BEGINWARNING", m_OnBeginWarning );
                ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_LEVEL_ENDWARNING", m_OnEndWarning );
                ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_BOSS_START", m_OnBossStart );
                ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_BOSS_END", m_OnBossEnd );
                
                ExSingleton<ExMessenger>.Instance.UnRegister( "MSG_LEVEL_START", m_OnLevelStart );
	        }
	    }
        
        public void OnShipPos( Vector3 pos )
        {
            // shipVec becomes the unit direction moved since the last report, or zero when the
            // ship stayed put; Normalize is skipped for a zero vector, which has no direction.
            shipVec = pos - shipPos;
            if (shipVec.Length() != 0)
            {
                shipVec.Normalize();
            }
            shipPos = pos;
        }

        void OnShipDie()
        {
            // A death during a boss fight keeps the boss tint.
            if (bossStart)
            {
                return;
            }
            // Stopping first lets the new fade start from whatever colour the interrupted fade
            // reached.
            colorFadeInv.Stop();
            
            // Layer 0's scale is 1, so its RGB is the current base tint.
            Vector4 color = layer[0].Color;
            colorScaleInv.Start = new Vector3(color.X, color.Y, color.Z);
            colorScaleInv.End = LEVEL_COLOR;
            clearColorInv.Start = GetBgClearColor();
            clearColorInv.End = LEVEL_CLEAR_COLOR;
            colorFadeInv.Play();
        }

	    void OnBeginWarning()
	    {
            colorFadeInv.Stop();

            Vector4 col = layer[0].Color;
            colorScaleInv.Start = new Vector3(col.X, col.Y, col.Z);
            colorScaleInv.End = SUSHI_COLOR;
            clearColorInv.Start = GetBgClearColor();
            clearColorInv.End = SUSHI_CLEAR_COLOR;
            colorFadeInv.Play();
	    }
	    
        void OnEndWarning()
        {
            colorFadeInv.Stop();

            Vector4 color = layer[0].Color;
            colorScaleInv.Start = new Vector3(color.X, color.Y, color.Z);
            colorScaleInv.End = LEVEL_COLOR;
            clearColorInv.Start = GetBgClearColor();
            clearColorInv.End = LEVEL_CLEAR_COLOR;
            colorFadeInv.Play();
        }

	    void OnBossStart()
        {
            // Set before fading, so OnShipDie ignores any death during the boss fight.
            bossStart = true;
            colorFadeInv.Stop();

            Vector4 color = layer[0].Color;
            colorScaleInv.Start = new Vector3(color.X, color.Y, color.Z);
            colorScaleInv.End = BOSS_COLOR;
            clearColorInv.Start = GetBgClearColor();
            clearColorInv.End = BOSS_CLEAR_COLOR;
            colorFadeInv.Play();
        }

        void OnBossEnd()
        {
            // Cleared so that deaths fade back to the level colour again.
            bossStart = false;
            colorFadeInv.Stop();

            Vector4 color = layer[0].Color;
            colorScaleInv.Start = new Vector3(color.X, color.Y, color.Z);
            colorScaleInv.End = LEVEL_COLOR;
            clearColorInv.Start = GetBgClearColor();
            clearColorInv.End = LEVEL_CLEAR_COLOR;
            colorFadeInv.Play();
        }

        public void OnLevelStart(int level)
        {
            bossStart = false;
            StopAllIntervals();
            // The slot comes from LevelMan, e.g. CurrentChapter 1 on a boss level gives 1 * 2 + 1
            // = 3.
            int textureIdx = ExSingleton<LevelMan>.Instance.CurrentChapter * 2 + (ExSingleton<LevelMan>.Instance.IsBossLevel ? 1 : 0);
            // Must run before SetLayerCurrTexture, which overwrites currBgTexture.
            SetLayerPrevTexture(currBgTexture);
            SetLayerCurrTexture(bgTexture[textureIdx]);
            // Resets the blend to 0 so it can rise again while textureFadeInv plays up to 1.
            SetCrossFadeFactor( Vector3.Zero );
            
            Vector4 color = layer[0].Color;
            colorScaleInv.Start = new Vector3(color.X, color.Y, color.Z);
            colorScaleInv.End = LEVEL_COLOR;
            clearColorInv.Start = GetBgClearColor();
            clearColorInv.End = LEVEL_CLEAR_COLOR;
            textureFadeInv.Play();
            colorFadeInv.Play();
        }
	}
}
