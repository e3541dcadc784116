/*
 * Base for one post-processing step. It keeps a name that only the constructor sets, an input
 * given as a plain texture or a render target, an output render target and a final-stage flag,
 * each stored without checks. Draw and Update do nothing here, so subclasses override them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ExEngine.PostProcessor
{
    public abstract class ExPostProcessBase
    {
        string name = "";
        public string Name { get { return name; } }

        Texture2D inputTexture = null; //入力
        public Texture2D InputTexture
        {
            get { return inputTexture; }
            set { inputTexture = value; }
        }

        RenderTarget2D inputRT = null; //入力
        public RenderTarget2D InputRT
        {
            get { return inputRT; }
            set { inputRT = value; }
        }
        
        RenderTarget2D outputRT = null; //出力
        /// <summary>
        /// Despite its name, this property reads and writes the output render target.
        /// </summary>
        public RenderTarget2D OutputTexture
        {
            get { return outputRT; }
            set { outputRT = value; }
        }

        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        bool isFinal = false;
        public bool IsFinal
        {
            get { return isFinal; }
            set { isFinal = value; }
        }

        protected ExPostProcessBase(string name)
        {
            this.name = name;
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }


    }
}
