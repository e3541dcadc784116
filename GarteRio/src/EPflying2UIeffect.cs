/*
 * A 2D screen-space node holding one bubble sprite from the shared particle atlas; it attaches
 * itself to the 2D render layer as soon as it is built. The card is sized by
 * EvolutionItem.UI_RADIUS and starts hidden, and Show toggles it. GetEP2Dpos projects a world
 * position through the shared camera to 2D with Z set to zero. IsEnd and IsStaying are only stored
 * here.
 */
using Microsoft.Xna.Framework;

using ExEngine.SceneGraph;
using ExEngine;
using ExEngine.Graphics;

namespace GarteRio
{
    public class EPflying2UIeffect : ExNode
    {
        private ExTextureAtlas atlas;
        public ExAtlasCardNode m_Card;
        ExPerspectiveCamera m_Cam = ExSingleton<Camera>.Instance.Cam;

        float aspect;

        public Vector3 m_last2Dpos;

        private bool m_isEnd;
        public bool IsEnd { get { return m_isEnd; } set { m_isEnd = value; } }

        private bool m_isStaying;
        public bool IsStaying { get { return m_isStaying; } set { m_isStaying = value; } }
        public EPflying2UIeffect()
            : base("UIEPFXnode")
        {
            // Height over width, e.g. 1280x720 gives 0.5625. It scales X so the bubble stays round
            // on a wide screen.
            aspect = (float)(ExSingleton<ExGraphics>.Instance.Viewport.Height)
                    / (float)(ExSingleton<ExGraphics>.Instance.Viewport.Width);

            atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>("Images\\ParticleImages\\bigTextureAtlas");
            m_Card = new ExAtlasCardNode(atlas, new Vector2(-EvolutionItem.UI_RADIUS,
                    -EvolutionItem.UI_RADIUS), new Vector2(EvolutionItem.UI_RADIUS, EvolutionItem.UI_RADIUS), 0f);
            m_Card.SelectTexture("bubble_brightBlue2D");
            m_Card.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            m_Card.SetAlphaBlending(ExEngine.Graphics.ExAlphaBlendingMode.Translucent, true);

            m_Card.Hide = true;
            m_Card.SetLocalScaleX(aspect);
            // Every instance goes onto Render2d when it is built.
            ExScene.Render2d.AttachChild(this);
            AttachChild(m_Card);
            m_isEnd = false;
        }
        public void Show(bool show)
        {
            m_Card.Hide = !show;
        }
        public Vector3 GetEP2Dpos(Vector3 EnergyPos)
        {
            return new Vector3(ExEngine.Helper.ExMathHelper.Convert3dTo2dPos(EnergyPos, m_Cam), 0);
        }
        /// <summary>
        /// Keeps the aspect correction: a scale of 2 at aspect 0.5625 gives X 1.125 and Y and Z 2.
        /// </summary>
        public void SetScale(float scale)
        {
            m_Card.SetLocalScale(new Vector3(aspect * scale, scale, scale));
        }

    }
}
