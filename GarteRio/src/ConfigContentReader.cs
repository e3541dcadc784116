/*
 * Fills an existing ConfigContent from compiled XNA content: the window title, the window size as
 * integers, then world size, level size and a speed scale as floats, in a fixed order.
 */
using Microsoft.Xna.Framework.Content;
namespace GarteRio
{
	public class ConfigContentReader : ContentTypeReader<ConfigContent>
	{
		protected override ConfigContent Read(ContentReader input, ConfigContent existingInstance)
		{
			// The instance is filled in place and returned, so a null existingInstance would throw
			// here.
			existingInstance.WINDOW_TITLE										= input.ReadString();
			existingInstance.WINDOW_WIDTH											= input.ReadInt32();
			existingInstance.WINDOW_HEIGHT										= input.ReadInt32();
			existingInstance.WORLD_WIDTH										= input.ReadSingle();
            existingInstance.WORLD_HEIGHT										= input.ReadSingle();
			existingInstance.LEVEL_WIDTH										= input.ReadSingle();
			existingInstance.LEVEL_HEIGHT										= input.ReadSingle();
			existingInstance.SPEED_SCALE										= input.ReadSingle();
			return existingInstance;
		}
	}
}
