/*
 * Fills a supplied LifeItemContent from compiled content: two strings, four Vector3 transform
 * values, then radius, lifetime, pool count and fade-out time.
 */
using Microsoft.Xna.Framework.Content;

namespace GarteRio
{
    public class LifeItemContentReader : ContentTypeReader<LifeItemContent>
    {
        protected override LifeItemContent Read(ContentReader input, LifeItemContent existingInstance)
        {
            existingInstance.NAME = input.ReadString();
            existingInstance.TEXTURE = input.ReadString();
            
            existingInstance.TRANSLATION = input.ReadVector3();
            existingInstance.ROTATION = input.ReadVector3();		
            existingInstance.SCALE  = input.ReadVector3();      		
		    existingInstance.CENTER  = input.ReadVector3();		
		
		    // The reads follow the binary layout, so swapping any two would misread every later
		    // field.
		    existingInstance.RADIUS   = input.ReadSingle();      
		    existingInstance.LIFE_TIME  = input.ReadSingle();    
		    existingInstance.POOL_COUNT   = input.ReadInt32();    
		    existingInstance.FADEOUT_TIME = input.ReadSingle();

            return existingInstance;
        } 
    }  
}
