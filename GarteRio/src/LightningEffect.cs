/*
 * Draws a lightning bolt as one textured quad stretched between two points, flickering by
 * switching at random among eight atlas frames. The constructor sets additive blending,
 * clockwise-face culling and no depth test, then Initialize builds the four-vertex fan, loads the
 * shader and atlas and caches each frame's UV rectangle. Update rebuilds the corners from source,
 * destination and width after a setter flags a change. While the effect runs, Update also advances
 * a millisecond timer that chooses which frame's UVs go to the shader. Start and End turn that
 * flicker on and off.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;

namespace GarteRio {
  class LightningEffect : ExUserPrimitiveNode<VertexPositionTexture> {
    public LightningEffect( Vector3 start, Vector3 end, float width, float frameRate, string texName )
      : base( "lightningEffect", PrimitiveType.TriangleFan, null ) {
      source = start;
      destination = end;
      this.width = width;
      // Milliseconds each frame stays on screen: a frameRate of 8 gives 800 / 8 = 100 ms.
      frameLength = 800f / frameRate;
      m_texName = texName;
      SetAlphaBlending( ExEngine.Graphics.ExAlphaBlendingMode.AdditiveBlending, true );
      SetRenderState( ExEngine.Graphics.ExRenderState.CullClockwiseFace, true );
      SetRenderState( ExEngine.Graphics.ExRenderState.DepthBufferEnable, false );
      // Must run here, since Update writes parameters to the Effect this loads.
      Initialize( );
    }
    const int NUMBER_FRAMES = 8;
    int previousTexture;
    int newTexture;
    Vector3 source;
    Vector3 destination;
    float width;
    float frameLength;
    float timeToSpend;
    bool IsEnd;
    public bool FirstTimeUpdate;
    string m_texName;
    ExTextureAtlas atlas;

    /// <summary>
    /// One entry per frame: X and Y hold its start UV in the atlas, Z and W its UV size.
    /// </summary>
    Vector4[] textureLib;
    
    #region Function related to normal drawing
    void Initialize( ) {
      // The ±1 corners are placeholders; the first Update replaces each position but keeps its
      // texture coordinate.
      CreateBuffer( VertexPositionTexture.VertexElements, 4 );
      this[ 0 ] = new VertexPositionTexture( new Vector3( -1f, -1f, 0 ), Vector2.Zero );
      this[ 1 ] = new VertexPositionTexture( new Vector3( 1f, -1f, 0 ), new Vector2( 1f, 0f ) );
      this[ 2 ] = new VertexPositionTexture( new Vector3( 1f, 1f, 0 ), new Vector2( 1,1  ) );
      this[ 3 ] = new VertexPositionTexture( new Vector3( -1f, 1f, 0 ), new Vector2( 0f, 1f ) );
      Effect = ExSingleton<ExContent>.Instance.LoadEffect( "Shaders\\DrawLightningQuad", true );
      Effect.CurrentTechnique = Effect.Techniques[ "RenderNormal" ];
      atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>( "Images\\LightningImages\\bigTextureAtlas" );
      Effect.Parameters[ "screenTexture" ].SetValue( atlas.Texture );
      textureLib = new Vector4[ NUMBER_FRAMES ];
      for ( int i = 0; i != NUMBER_FRAMES; i++ ) {
        // Frame i is looked up under texName followed by i, for i from 0 to 7.
        string number = m_texName + i.ToString( );
        ExTextureAtlas.CoordData data = atlas.GetCoord( number );
        textureLib[ i ] = new Vector4( data.StartUV, data.DimUV.X, data.DimUV.Y );
      }
    }

    void SetPointPosition( ) {
      Vector3 direction = Vector3.Normalize( destination - source );
      // The side vector is the bolt direction turned 90° about Z, so the quad spreads in the XY
      // plane and is 2 * width across.
      Vector3 left = GetLeft( direction );
      float length = Vector3.Distance( source, destination );
      // Texture repeat grows with bolt length: a 260-unit bolt gives 260 / 130 = 2.
      Effect.Parameters[ "repeatY" ].SetValue( length / 130 );
        
      this[ 0 ] =  new VertexPositionTexture( source - left * width, this[0].TextureCoordinate );
      this[ 1 ] =  new VertexPositionTexture( source + left * width, this[1].TextureCoordinate );
      this[ 2 ] = new VertexPositionTexture( destination + left * width, this[2].TextureCoordinate );
      this[ 3 ] =  new VertexPositionTexture( destination - left * width, this[3].TextureCoordinate );
    }

    Vector3 GetLeft( Vector3 forward ) {
      return Vector3.Normalize( Vector3.Transform( forward, Matrix.CreateRotationZ( (float)( Math.PI * 0.5f ) ) ) );
    }

    bool dataChanged = true;
    public override void Update( GameTime gameTime ) {
      // Vertex positions are rebuilt on the first update and on the update after a setter has
      // run, which batches several setter calls into one rebuild.
      if ( dataChanged ){
        SetPointPosition();
        dataChanged = false;
      }
      if ( !IsEnd && !hide ) {//if the effect is not ended
        if ( this.FirstTimeUpdate ) {
          // A fresh Start begins on a random frame, not the one left from the last run.
          previousTexture = Main.random.Next( NUMBER_FRAMES );
          FirstTimeUpdate = false;
        }
        timeToSpend += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
        // Subtracting keeps the leftover time so timing doesn't drift; at most one frame change
        // happens per update, even after a long pause.
        if ( timeToSpend > frameLength ) {
          timeToSpend -= frameLength;
          int neww = Main.random.Next( NUMBER_FRAMES );
          // A repeated roll moves to the next frame so the image always changes: previous 7 and
          // roll 7 give (7 + 1) % 8 = 0.
          if ( neww == previousTexture ) {
            newTexture = ( neww + 1 ) % NUMBER_FRAMES;
          }
          else {
            newTexture = neww;
          }
          previousTexture = newTexture;
        }
        Effect.Parameters[ "startUV" ].SetValue( new Vector2(
          textureLib[ previousTexture ].X,
          textureLib[ previousTexture ].Y ) );

        Effect.Parameters[ "dimensionUV" ].SetValue( new Vector2(
          textureLib[ previousTexture ].Z,
          textureLib[ previousTexture ].W ) );
      }
      base.Update( gameTime );
    }
    #endregion
    #region functions related to changing the state of the lightning
    public void SetStart( Vector3 start ) {
      this.source = start;
      dataChanged = true;
    }
    public void SetEnd( Vector3 end ) {
      this.destination = end;
      dataChanged = true;
    }
    public void SetPosition( Vector3 start, Vector3 end ) {
      this.source = start;
      this.destination = end;
      dataChanged = true;
    }
    public void Start() {
      this.IsEnd = false;
      this.FirstTimeUpdate = true;
    }
    /// <summary>
    /// Only frame switching and shader updates stop; position rebuilds and base.Update still run.
    /// </summary>
    public void End() {
      this.IsEnd = true;
    }
    #endregion
  }
}
