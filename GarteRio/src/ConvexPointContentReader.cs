/*
 * Reads a convex point from compiled content by filling the instance the content pipeline passes
 * in, one field at a time in a fixed order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GarteRio
{
	public class ConvexPointContentReader : ContentTypeReader<ConvexPointContent>
	{
		protected override ConvexPointContent Read( ContentReader input, ConvexPointContent existingInstance )
		{
			// Values must be read in the same order they were written: name, translation,
			// rotation, scale, center, then radius.
			existingInstance.NAME        = input.ReadString();
			existingInstance.TRANSLATION = input.ReadVector3();
			existingInstance.ROTATION    = input.ReadVector3();
			existingInstance.SCALE       = input.ReadVector3();
			existingInstance.CENTER      = input.ReadVector3();
			existingInstance.RADIUS      = input.ReadSingle();
			return existingInstance;
		}
	}
}
