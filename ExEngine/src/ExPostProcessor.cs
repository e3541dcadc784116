/*
 * Abstract base for post-processing steps: subclasses implement Process and Draw, and the base
 * stores a name, draw order and active flag.
 */
using Microsoft.Xna.Framework;

namespace ExEngine {
    public abstract class ExPostProcessor {
        public int DrawOrder;
        public string Name;
        public bool Active;

        public abstract void Process(GameTime gameTime);
        public abstract void Draw(GameTime gameTime);

        /// <summary>
        /// Uses a draw order of 0.
        /// </summary>
        public ExPostProcessor(string name)
            : this(name, 0) {
        }

        public ExPostProcessor(string name, int drawOrder) {
            Name = name;
            DrawOrder = drawOrder;
            // Every new processor starts active.
            Active = true;
        }
    }
}
