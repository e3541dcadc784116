/*
 * Content reader that fills an existing EnemyContent from compiled data: name, gloss map, scale,
 * four move directions, inner and outer collision spheres, speeds and score.
 */
using ExEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
namespace GarteRio
{
    public class EnemyContentReader : ContentTypeReader<EnemyContent>
    {
        protected override EnemyContent Read(ContentReader input, EnemyContent existingInstance)
        {
            existingInstance.NAME = input.ReadString();

			// Get glossmap
            existingInstance.GLOSSMAP = input.ReadString();
			
			// Transform Data
			existingInstance.SCALE = input.ReadVector3();
			
			// Move Data
			existingInstance.DIRECTIONS = new List<Vector3>( 4 );
			// Exactly four direction vectors are read. The count is fixed here and not read from
			// the data, so the writer must emit four.
			for( int i = 0; i != 4; ++i )
			{
				existingInstance.DIRECTIONS.Add( input.ReadVector3() );
			}

			// Collision Data
			existingInstance.INNER_COL_JOINT = input.ReadString();
			// The inner sphere is tied to a named joint, while the outer one has only a center and
			// a radius.
			existingInstance.INNER_COL_CENTER = input.ReadVector3();
			existingInstance.INNER_COL_RADIUS = input.ReadSingle();
			existingInstance.OUTER_COL_CENTER = input.ReadVector3();
			existingInstance.OUTER_COL_RADIUS = input.ReadSingle();

			// Speed & score
            existingInstance.SPEED = input.ReadSingle();
            existingInstance.ANGULAR_SPEED = input.ReadSingle();
			existingInstance.SCORE = input.ReadInt32();

            return existingInstance;
        }
    }
}
