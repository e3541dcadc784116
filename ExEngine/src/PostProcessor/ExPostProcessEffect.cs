using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.PostProcessor
{
    /// <summary>
    /// A named chain of components run in the order they were added: the first one takes the
    /// effect's input, each later one the output of the one before, and the last one gives the
    /// effect's output (the screen when the effect is the final one).
    /// </summary>
    public class ExPostProcessEffect : ExPostProcessBase
    {
        private List<ExPostProcessComponent> components = new List<ExPostProcessComponent>();

        private bool isEnabled = true;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public ExPostProcessEffect(string name)
            : base(name)
        {
        }

        public void AddComponent(ExPostProcessComponent component)
        {
            components.Add(component);
        }

        /// <summary>
        /// True when any component needs the scene texture.
        /// </summary>
        public bool DoesUpdateSceneTexture()
        {
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i].UpdateSceneTexture)
                {
                    return true;
                }
            }
            return false;
        }

        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < components.Count; i++)
            {
                components[i].Update(gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Texture2D input = InputTexture;
            for (int i = 0; i < components.Count; i++)
            {
                ExPostProcessComponent component = components[i];
                component.IsFinal = IsFinal && i == components.Count - 1;
                component.InputTexture = input;
                component.Draw(gameTime);

                OutputTexture = component.OutputTexture;
                if (OutputTexture != null)
                {
                    input = OutputTexture.GetTexture();
                }
            }
        }
    }
}
