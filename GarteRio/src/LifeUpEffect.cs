/*
 * Shows the "life_up" image from the evolution atlas with a one-second hold, placed on screen
 * where a given world position projects through the camera.
 */
using Microsoft.Xna.Framework;
using  ExEngine;
using ExEngine.Graphics;
using ExEngine.Helper;

namespace GarteRio
{
    public class LifeUpEffect : PopEffect
    {
        const float WAIT_TIME = 1;

        public LifeUpEffect() : base("Images\\Evolution\\evolutionAtlas", "life_up", WAIT_TIME)
        {
            
        }

        public void Play(Vector3 pos)
        {
            Vector2 l_pos = ExMathHelper.Convert3dTo2dPos(pos, Camera.Instance.Cam);

            // The projected 2D point is set on the card before Play attaches it.
            m_Card.SetLocalTranslate(new Vector3(l_pos, 0));

            Play();
        }


    }
      
}
