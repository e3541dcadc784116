/*
 * Passes the evolution atlas, its levelStart entry and a 2.5 wait time to PopEffect.
 */
namespace GarteRio
{
    class LevelStartEffect : PopEffect
    {
        private const float WAIT_TIME = 2.5f;

        public LevelStartEffect()
            : base("Images\\Evolution\\evolutionAtlas", "levelStart", WAIT_TIME)
        { }
    }
}
