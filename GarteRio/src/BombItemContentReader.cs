/*
 * Fills the BombItemContent instance the content pipeline passes in, reading two strings, four
 * Vector3 values, two floats, an int and a final float in a fixed order.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TWrite = GarteRio.BombItemContent;

namespace GarteRio
{
	public class BombItemContentReader : Microsoft.Xna.Framework.Content.ContentTypeReader<TWrite>
	{
		protected override TWrite Read(Microsoft.Xna.Framework.Content.ContentReader input, TWrite existingInstance)
		{
			// The read order must match the order the content was written in; one field out of
			// step shifts every later value.
			existingInstance.NAME = input.ReadString();
			existingInstance.TEXTURE = input.ReadString();
			existingInstance.TRANSLATION = input.ReadVector3();
			existingInstance.ROTATION = input.ReadVector3();
			existingInstance.SCALE = input.ReadVector3();
			existingInstance.CENTER = input.ReadVector3();
			existingInstance.RADIUS = input.ReadSingle();
			existingInstance.LIFE_TIME = input.ReadSingle();
			existingInstance.POOL_COUNT = input.ReadInt32();
			existingInstance.FADEOUT_TIME = input.ReadSingle();

			return existingInstance;
		}
	}
}
