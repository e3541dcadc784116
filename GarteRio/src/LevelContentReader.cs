/*
 * Fills a LevelContent from a content stream in a fixed order: TIME_LIMIT, MAP, MAX_EP, then a
 * count followed by that many strings for LIST_ENEMY_GEN. The writer must emit the same order.
 */
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace GarteRio {
    public class LevelContentReader : ContentTypeReader<LevelContent> {

        protected override LevelContent Read(ContentReader input, LevelContent existingInstance) {
            existingInstance.TIME_LIMIT = input.ReadSingle();
            existingInstance.MAP = input.ReadString();
            existingInstance.MAX_EP = input.ReadSingle();
            existingInstance.NUM_ENEMY_GEN = input.ReadInt32();
            existingInstance.LIST_ENEMY_GEN = new List<string>(existingInstance.NUM_ENEMY_GEN);
            for (int i = 0; i != existingInstance.NUM_ENEMY_GEN; i++) {
                existingInstance.LIST_ENEMY_GEN.Add(input.ReadString());
            }
            return existingInstance;
        }
    }
}
