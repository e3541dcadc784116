/*
 * Pop effect showing the tribomb image from the evolution atlas, placed over a world position.
 */
using ExEngine;
using ExEngine.Helper;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
namespace GarteRio
{
    public class BombUpEffect : PopEffect
    {
        private const float WAIT_TIME = 1f;
        public BombUpEffect()
            : base("Images\\Evolution\\evolutionAtlas", "tribomb", WAIT_TIME)
        {

        }
        public void Play(Vector3 pos)
        {
            // Projects the world point to 2D through the shared camera, with Z set to zero, before
            // playing.
            m_Card.SetLocalTranslate(new Vector3(ExMathHelper.Convert3dTo2dPos(pos, ExSingleton<Camera>.Instance.Cam), 0f));
            Play();
        }
    }

}
