/*
 * Check-box control built on the button. The pressed flag holds the checked state, the square at
 * the left of the bounding box is the clickable box, and the label starts a quarter of a box width
 * to its right. A left-button press inside the box toggles the state, shows or hides the check
 * overlay child and raises a change event marked as input; the other mouse handlers do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ExEngine.SceneGraph;

namespace ExEngine.UI
{
    public class ExUICheckBox : ExUIButton
    {
        protected ExUIRectangle rectText;

        /// <summary>
        /// Setting Checked raises the change event flagged as not from input, even for an unchanged
        /// value, and leaves the overlay child untouched until UpdateNodes runs.
        /// </summary>
        public bool Checked { get { return pressed; } set { SetCheckedInternal(value, false); } }

        public ExUICheckBox(ExUIDialog dialog)
            : base(dialog)
        {
            type = ExUIControlType.CheckBox;
            pressed = false;
        }

        protected override void UpdateRects()
        {
            base.UpdateRects();

            rectButton = boundingBox;
            // The box is square, with its width equal to the control's height: a 200x20 control
            // gets a 20x20 box, and its text starts 25 units in.
            rectButton.Right = rectButton.Left + rectButton.Height;

            rectText = boundingBox;
            rectText.Left += 1.25f * rectButton.Width;
        }

        protected override void UpdateNodes()
        {
            ExTextNode textNode = GetTextNode();
            if (textNode != null)
            {
                textNode.SetLocalTranslateX(1.25f * rectButton.Width);
                textNode.SetLocalTranslateY((Height - textNode.TextHeight) / 2f);
            }

            if (buttonOverIndex >= 0)
            {
                // The overlay child is shown only while the box is checked.
                node.GetChild(buttonOverIndex).Hide = !pressed;
            }
        }

        protected void SetCheckedInternal(bool pressed, bool fromInput)
        {
            this.pressed = pressed;
            FireControlChangedEvent(ExUIControlType.CheckBox, this, fromInput);
        }

        public override void OnMouseDown(int mouseX, int mouseY, MouseState mouseState)
        {
            if (mouseState.LeftButton == ButtonState.Pressed && rectButton.ContainsPoint((float)mouseX, (float)mouseY))
            {
                pressed = !pressed;
                node.GetChild(buttonOverIndex).Hide = !pressed;
                FireControlChangedEvent(ExUIControlType.CheckBox, this, true);
            }
        }

        public override void OnMouseUp(int mouseX, int mouseY, MouseState mouseState)
        {
        }

        public override void OnMouseOver(int mouseX, int mouseY, MouseState mouseState)
        {
        }

        public override void OnMouseOut(int mouseX, int mouseY, MouseState mouseState)
        {
        }
    }
}
