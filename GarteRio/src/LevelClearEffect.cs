/*
 * Pop-up effect that shows the "goodJob" image from the evolution atlas, with a 2.5-second wait
 * time.
 */
namespace GarteRio
{
    class LevelClearEffect : PopEffect
    {
        private const float WAIT_TIME = 2.5f;

        public LevelClearEffect()
            : base("Images\\Evolution\\evolutionAtlas", "goodJob", WAIT_TIME)
        {
        }
    }
}
