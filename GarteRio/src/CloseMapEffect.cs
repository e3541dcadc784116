/*
 * Sets up a PopEffect with the evolution atlas, its closeTheMap entry and a 2.5-second wait time.
 */
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
	class CloseMapEffect : PopEffect
	{
		const float WAIT_TIME = 2.5f;

		public CloseMapEffect() : base( "Images\\Evolution\\evolutionAtlas", "closeTheMap", WAIT_TIME )
		{
		}
	}
}
