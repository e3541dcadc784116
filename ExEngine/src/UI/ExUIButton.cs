/*
 * Builds a clickable button from two textured quads cut from the UI theme texture. Element 0 is
 * the visible face, and element 1 is a highlight that starts hidden; mouse-over shows it and
 * mouse-out hides it again. A left-button press inside the bounding box sets Pressed and raises a
 * control-changed event, and a left-button release clears it. The quads take their size from
 * rectButton, which only UpdateRects fills from boundingBox, so the rects must be updated before
 * CreateRenderables runs.
 */
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace ExEngine.UI
{
    public class ExUIButton : ExUIStatic
    {
        protected bool pressed;

        protected ExUIRectangle rectButton;

        /// <summary>
        /// These hold the child indices returned by AttachChild and stay -1 until CreateRenderables
        /// runs. The mouse-over and mouse-out handlers look up the highlight quad through
        /// buttonOverIndex.
        /// </summary>
        protected int buttonNormalIndex = -1;
        protected int buttonOverIndex = -1;

        public ExUIButton(ExUIDialog dialog) : base(dialog)
        {
            type = ExUIControlType.Button;
            hotkey = Keys.None;
            pressed = false;
        }

        public bool Pressed
        {
            get
            {
                return this.pressed;
            }
        }

        public override void CreateRenderables()
        {
            buttonNormalIndex = CreateButton(0, false, rectButton);
            buttonOverIndex = CreateButton(1, true, rectButton);

            // The two button quads are attached before the base class adds its own renderables.
            base.CreateRenderables();
        }

        protected int CreateButton(int elementIndex, bool hide, ExUIRectangle rectangle)
        {
            ExUIElement element = elements[elementIndex];
            ExUITheme theme = ExUI.Instance.Theme;

            Vector2 leftBottom = new Vector2(0.0f, 0.0f);
            Vector2 rightTop = new Vector2(rectangle.Width, rectangle.Height);

            Vector2 uvLeftBottom = new Vector2(element.RectTexture.Left, element.RectTexture.Bottom);
            Vector2 uvRightTop = new Vector2(element.RectTexture.Right, element.RectTexture.Top);

            float tmp;
            // On a negative horizontal axis the X corners swap. With width 100, leftBottom.X
            // becomes 100 and rightTop.X becomes 0, while the UV corners stay as they were read.
            if (ExUI.Instance.LeftToRight == ExAxisOrientation.Negative)
            {
                tmp = leftBottom.X + rightTop.X;
                leftBottom.X = tmp - leftBottom.X;
                rightTop.X = tmp - rightTop.X;
            }

            // On a negative vertical axis the Y corners swap in the same way. With height 40,
            // leftBottom.Y becomes 40 and rightTop.Y becomes 0.
            if (ExUI.Instance.BottomToTop == ExAxisOrientation.Negative)
            {
                tmp = leftBottom.Y;
                leftBottom.Y = rightTop.Y;
                rightTop.Y = tmp;
            }

            var quadNode = new ExTextureCardNode("ExTextureCardNode_Button", theme.Texture, leftBottom, rightTop, 0, uvLeftBottom, uvRightTop,
                ExTextureCardHint.None, ExUI.Instance.ElementPivotHint);

            quadNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            quadNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            quadNode.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);

            quadNode.Hide = hide;

            return node.AttachChild(quadNode);
        }

        protected override void UpdateRects()
        {
            base.UpdateRects();

            rectButton = boundingBox;
        }

        protected override void UpdateNodes()
        {
            ExTextNode textNode = GetTextNode();
            if (textNode != null)
            {
                // This centres the label inside the button. A 120-wide button with 80-wide text
                // gets an X offset of (120 - 80) / 2 = 20.
                textNode.SetLocalTranslateX((Width - textNode.TextWidth) / 2);
                textNode.SetLocalTranslateY((Height - textNode.TextHeight) / 2);
            }
        }

        public override bool ContainsPoint(float x, float y)
        {
            return (boundingBox.ContainsPoint(x, y));
        }

        public override void OnMouseDown(int mouseX, int mouseY, MouseState mouseState)
        {
            if (mouseState.LeftButton == ButtonState.Pressed)
            {
                // A press outside the button is ignored, so the event fires only for clicks that
                // hit the bounding box.
                if ((ContainsPoint(mouseX, mouseY)))
                {
                    this.pressed = true;
                    FireControlChangedEvent(ExUIControlType.Button, this, true);
                }
            }
        }

        public override void OnMouseUp(int mouseX, int mouseY, MouseState mouseState)
        {
            if (mouseState.LeftButton == ButtonState.Released)
            {
                // Pressed is cleared on any left-button release, even one outside the button, and
                // no event is raised for the release.
                this.pressed = false;
            }
        }

        public override void OnMouseOver(int mouseX, int mouseY, MouseState mouseState)
        {
            node.GetChild(buttonOverIndex).Hide = false;
        }

        public override void OnMouseOut(int mouseX, int mouseY, MouseState mouseState)
        {
            node.GetChild(buttonOverIndex).Hide = true;
        }
    }
}
