/*
 * One textured piece of a cone-shaped menu. The constructor builds a MenuItemNode spanning an
 * angle range on the owning MenuSlice's cone and attaches it to the slice's rotating root. Select
 * and Deselect fade the node's color scale toward full opacity or 0.2 alpha. Each fade starts from
 * whatever color the node has at that moment, so an interrupted fade carries on without a jump. An
 * item counts as locked when its node has an overlay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
    class MenuItem
    {
        private MenuSlice   menuSlice;
        private MenuItemNode menuItemNode;
        private string      name;
        /// <summary>
        /// Middle of the angle span, e.g. minAngle 30 and maxAngle 90 give 60.
        /// </summary>
        private float       orientation;

        private ExEngine.ExGenInterval<Vector4> fadeInv;
        
        public MenuItemNode Node { get { return menuItemNode; } }
        public float Orientation { get { return orientation; } }
        public string Name { get { return name; } }
        /// <summary>
        /// Uses the whole texture, UV (0,0) to (1,1).
        /// </summary>
        public MenuItem(string name, MenuSlice menuSlice, Texture2D texture, float minAngle, float maxAngle, float height)
            : this(name, menuSlice, texture, Vector2.Zero, Vector2.One, minAngle, maxAngle, height)
        {
        }

        public MenuItem(string name, MenuSlice menuSlice, Texture2D texture, Vector2 minUV, Vector2 maxUV, float minAngle, float maxAngle, float height)
        {
            this.name = name;
            this.menuSlice = menuSlice;
            orientation = (minAngle + maxAngle) / 2.0f;
            menuItemNode = new MenuItemNode(texture, minUV, maxUV, menuSlice.ConeRadius, menuSlice.ConeHeight, minAngle, maxAngle, height);
            this.menuSlice.RotateRoot.AttachChild(menuItemNode);
            // Start and end values are placeholders; Select and Deselect set both before each
            // Play.
            this.fadeInv = new ExEngine.ExGenInterval<Vector4>(this.OnFade, 0.3f, Vector4.Zero, Vector4.Zero);
        }

        private void OnFade(Vector4 start, Vector4 end, float t)
        {
            // SmoothStep eases t so the fade starts and ends slowly.
            this.menuItemNode.ColorScale = Vector4.Lerp(start, end, MathHelper.SmoothStep(0f,1f,t));
        }

        public void Select()
        {
            // Starting from the current color lets a new fade take over from one still running.
            this.fadeInv.Start = menuItemNode.ColorScale;
            this.fadeInv.End = new Vector4(1f, 1f, 1f, 1f);
            this.fadeInv.Play();
        }

        public void Deselect()
        {
            this.fadeInv.Start = menuItemNode.ColorScale;
            this.fadeInv.End = new Vector4(1f, 1f, 1f, 0.2f);
            this.fadeInv.Play();
        }

        public void SetTexture(Texture2D texture)
        {
            // Swaps the diffuse texture through the effect parameter found by its semantic.
            this.menuItemNode.Effect.Parameters.GetParameterBySemantic("DIFFUSEMAP0").SetValue(texture);
        }

        public void SetOverlay(Texture2D overlayTexture, Vector2 startUV, Vector2 dimUV)
        {
            this.menuItemNode.SetOverlay(overlayTexture, startUV, dimUV);
        }

        public bool IsLocked()
        {
            return this.menuItemNode.IsOverlay;
        }
    }
}
