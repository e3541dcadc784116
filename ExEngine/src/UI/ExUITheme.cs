/*
 * Builds a UI skin from one controls texture and one font: on construction it defines, for each
 * control type, numbered elements that pair a region of that texture with per-state texture and
 * font colors, grouped into one holder per control type. SetRect turns pixel rectangles into
 * texture coordinates, and AddElement routes each element to the holder for its type, creating the
 * holder the first time a type appears. The texture must be set before elements are built, since
 * every rectangle is scaled by its size. Callers read the result through ElementHolders.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ExEngine.UI
{
    public class ExUITheme
    {
        private string name;
        public string Name
        {
            get { return this.name; }
        }

        private Texture2D controlsTexture;
        public Texture2D Texture
        {
            get { return this.controlsTexture; }
        }

        private ExSpriteFont font;
        public ExSpriteFont Font
        {
            get { return this.font; }
        }

        /// <summary>
        /// One holder per control type, in the order types were first added; the getter returns
        /// this list itself, so changes made by callers affect the theme.
        /// </summary>
        private List<ExUIElementHolder> elementHolders;
        public List<ExUIElementHolder> ElementHolders
        {
            get { return this.elementHolders; }
        }

        /// <summary>
        /// Fields are stored before InitElements runs because it reads controlsTexture for every
        /// rectangle and the font for the elements; a null texture makes the first SetRect throw a
        /// NullReferenceException.
        /// </summary>
        public ExUITheme(string name, Texture2D controlsTexture, ExSpriteFont font)
        {
            this.name = name;
            this.controlsTexture = controlsTexture;
            this.font = font;

            this.InitElements();
        }

        /// <summary>
        /// Linear search by control type: the first holder with a matching type takes the element
        /// at elementIndex; otherwise a new holder is appended, so each type gets one holder as
        /// long as holders are added only here.
        /// </summary>
        private void AddElement(ExUIControlType controlType, int elementIndex, ExUIElement element)
        {
            for (int i = 0; i < this.elementHolders.Count; i++)
            {
                if (this.elementHolders[i].ControlType == controlType)
                {
                    this.elementHolders[i].AddElement(elementIndex, element);
                    return;
                }
            }
            ExUIElementHolder elementHolder = new ExUIElementHolder();
            elementHolder.ControlType = controlType;
            elementHolder.AddElement(elementIndex, element);
            this.elementHolders.Add(elementHolder);
        }

        /// <summary>
        /// Converts a pixel rectangle into 0..1 texture coordinates, pulling each edge half a texel
        /// inward. Example with a 256-pixel-wide texture: left 0 becomes 0.5/256 ≈ 0.00195 and
        /// right 136 becomes 135.5/256 ≈ 0.529.
        /// </summary>
        private void SetRect(out ExUIRectangle rectTexture, int pxLeft, int pxTop, int pxRight, int pxBottom)
        {
            rectTexture.Left = (pxLeft + 0.5f) / this.controlsTexture.Width;
            rectTexture.Right = (pxRight - 0.5f) / this.controlsTexture.Width;
            rectTexture.Top = (pxTop + 0.5f) / this.controlsTexture.Height;
            rectTexture.Bottom = (pxBottom - 0.5f) / this.controlsTexture.Height;
        }

        /// <summary>
        /// All calls work on a single ExUIElement object: between AddElement calls only the listed
        /// properties change, so fonts, colors and textures set for one control are still on the
        /// object at the next call unless reset. Reordering the blocks changes what each element
        /// holds. The result is nine holders: Static, Button, CheckBox, RadioButton, ComboBox,
        /// Slider, ScrollBar, EditBox, ListBox.
        /// </summary>
        private void InitElements()
        {
            this.elementHolders = new List<ExUIElementHolder>();

            #region ExUIStatic

            // The static text element gets no texture here, only the font and a dimmed Disabled
            // font color.
            ExUIElement element = new ExUIElement();
            element.SetFont(this.font);
            // Color arrays are indexed by the ExUIControlState value cast to int.
            element.FontColor.States[(int)ExUIControlState.Disabled] = new Color(200, 200, 200, 200);
            this.AddElement(ExUIControlType.Static, 0, element);

            #endregion

            #region ExUIButton

            // Left unassigned here; SetRect's out parameter assigns it before each use.
            ExUIRectangle rectangle;

            // Button index 0 takes pixels x 0..136, y 0..54; the Disabled font color from the
            // static element is still set.
            SetRect(out rectangle, 0, 0, 136, 54);
            element.SetTexture(this.controlsTexture, rectangle);
            element.SetFont(this.font);
            element.TextureColor.States[(int)ExUIControlState.Normal] = new Color(255, 255, 255, 150);
            element.TextureColor.States[(int)ExUIControlState.Pressed] = new Color(255, 255, 255, 200);
            element.FontColor.States[(int)ExUIControlState.MouseOver] = new Color(0, 0, 0, 255);
            this.AddElement(ExUIControlType.Button, 0, element);

            // Index 1 takes the strip x 136..252 beside it; this SetTexture call passes a third
            // color with alpha 0, then MouseOver, Pressed and Focus texture colors are set over
            // what index 0 left.
            SetRect(out rectangle, 136, 0, 252, 54);
            element.SetTexture(this.controlsTexture, rectangle, new Color(255, 255, 255, 0));
            element.TextureColor.States[(int)ExUIControlState.MouseOver] = new Color(255, 255, 255, 160);
            element.TextureColor.States[(int)ExUIControlState.Pressed] = new Color(0, 0, 0, 60);
            element.TextureColor.States[(int)ExUIControlState.Focus] = new Color(255, 255, 255, 30);
            this.AddElement(ExUIControlType.Button, 1, element);

            #endregion

            #region ExUICheckBox

            // Check box and radio button each use two 27-pixel squares in the row y 54..81, at x 0
            // and 27 for the check box and 54 and 81 for the radio button; index 1 differs from
            // index 0 only in its rectangle.
            SetRect(out rectangle, 0, 54, 27, 81);
            element.SetTexture(this.controlsTexture, rectangle);
            element.SetFont(this.font, Color.White);
            element.FontColor.States[(int)ExUIControlState.Disabled] = new Color(200, 200, 200, 200);
            element.TextureColor.States[(int)ExUIControlState.Normal] = new Color(255, 255, 255, 150);
            element.TextureColor.States[(int)ExUIControlState.Focus] = new Color(255, 255, 255, 200);
            element.TextureColor.States[(int)ExUIControlState.Pressed] = Color.White;
            this.AddElement(ExUIControlType.CheckBox, 0, element);

            SetRect(out rectangle, 27, 54, 54, 81);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.CheckBox, 1, element);

            #endregion

            #region ExUIRadioButton

            SetRect(out rectangle, 54, 54, 81, 81);
            element.SetTexture(this.controlsTexture, rectangle);
            element.SetFont(this.font, Color.White);
            element.FontColor.States[(int)ExUIControlState.Disabled] = new Color(200, 200, 200, 200);
            element.TextureColor.States[(int)ExUIControlState.Normal] = new Color(255, 255, 255, 150);
            element.TextureColor.States[(int)ExUIControlState.Focus] = new Color(255, 255, 255, 200);
            element.TextureColor.States[(int)ExUIControlState.Pressed] = Color.White;
            this.AddElement(ExUIControlType.RadioButton, 0, element);

            SetRect(out rectangle, 81, 54, 108, 81);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.RadioButton, 1, element);

            #endregion

            #region ExUIComboBox

            // The combo box has four elements; index 2 shares its rectangle (13,123)-(241,160)
            // with list box index 0, and indexes 2 and 3 change only the rectangle and font color.
            SetRect(out rectangle, 7, 81, 247, 123);
            element.SetTexture(this.controlsTexture, rectangle);
            element.SetFont(this.font);
            element.TextureColor.States[(int)ExUIControlState.Normal] = new Color(200, 200, 200, 150);
            element.TextureColor.States[(int)ExUIControlState.Focus] = new Color(230, 230, 230, 170);
            element.TextureColor.States[(int)ExUIControlState.Disabled] = new Color(200, 200, 200, 70);
            element.FontColor.States[(int)ExUIControlState.MouseOver] = new Color(0, 0, 0, 255);
            element.FontColor.States[(int)ExUIControlState.Pressed] = new Color(0, 0, 0, 255);
            element.FontColor.States[(int)ExUIControlState.Disabled] = new Color(200, 200, 200, 200);
            this.AddElement(ExUIControlType.ComboBox, 0, element);

            SetRect(out rectangle, 98, 189, 151, 238);
            element.SetTexture(this.controlsTexture, rectangle);
            element.TextureColor.States[(int)ExUIControlState.Normal] = new Color(255, 255, 255, 150);
            element.TextureColor.States[(int)ExUIControlState.Pressed] = new Color(150, 150, 150, 255);
            element.TextureColor.States[(int)ExUIControlState.Focus] = new Color(255, 255, 255, 200);
            element.TextureColor.States[(int)ExUIControlState.Disabled] = new Color(255, 255, 255, 70);
            this.AddElement(ExUIControlType.ComboBox, 1, element);

            SetRect(out rectangle, 13, 123, 241, 160);
            element.SetTexture(this.controlsTexture, rectangle);
            element.SetFont(this.font, new Color(0, 0, 0, 255));
            this.AddElement(ExUIControlType.ComboBox, 2, element);

            SetRect(out rectangle, 12, 163, 239, 183);
            element.SetTexture(this.controlsTexture, rectangle);
            element.SetFont(this.font, Color.White);
            this.AddElement(ExUIControlType.ComboBox, 3, element);

            #endregion

            #region ExUISlider

            // Slider index 1 only swaps the rectangle, keeping the colors set for index 0.
            SetRect(out rectangle, 1, 187, 93, 228);
            element.SetTexture(this.controlsTexture, rectangle);
            element.TextureColor.States[(int)ExUIControlState.Normal] = new Color(255, 255, 255, 150);
            element.TextureColor.States[(int)ExUIControlState.Focus] = new Color(255, 255, 255, 200);
            element.TextureColor.States[(int)ExUIControlState.Disabled] = new Color(255, 255, 255, 70);
            this.AddElement(ExUIControlType.Slider, 0, element);

            SetRect(out rectangle, 151, 193, 192, 234);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.Slider, 1, element);

            #endregion

            #region ExUIScrollBar

            // Scroll bar rectangles are offsets from this corner; the three stacked pieces span x
            // 196..218, with index 1 at y 192..212, index 0 at 212..223 and index 2 at 223..244.
            int nScrollBarStartX = 196; 
            int nScrollBarStartY = 191;
            
            SetRect(out rectangle, nScrollBarStartX, nScrollBarStartY + 21, nScrollBarStartX + 22, nScrollBarStartY + 32);
            element.SetTexture(this.controlsTexture, rectangle);
            element.TextureColor.States[(int)ExUIControlState.Disabled] = new Color(200, 200, 200, 255);
            this.AddElement(ExUIControlType.ScrollBar, 0, element);

            SetRect(out rectangle, nScrollBarStartX, nScrollBarStartY + 1, nScrollBarStartX + 22, nScrollBarStartY + 21);
            element.SetTexture(this.controlsTexture, rectangle);
            element.TextureColor.States[(int)ExUIControlState.Disabled] = new Color(200, 200, 200, 255);
            this.AddElement(ExUIControlType.ScrollBar, 1, element);

            SetRect(out rectangle, nScrollBarStartX, nScrollBarStartY + 32, nScrollBarStartX + 22, nScrollBarStartY + 53);
            element.SetTexture(this.controlsTexture, rectangle);
            element.TextureColor.States[(int)ExUIControlState.Disabled] = new Color(200, 200, 200, 255);
            this.AddElement(ExUIControlType.ScrollBar, 2, element);

            // Index 3 uses absolute coordinates rather than offsets and keeps the Disabled color
            // set just before.
            SetRect(out rectangle, 220, 192, 238, 234);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.ScrollBar, 3, element);

            #endregion

            #region ExUIEditBox

            // The font color is set once for all nine edit box pieces; texture colors left from
            // the scroll bar block remain on the element.
            element.SetFont(this.font, new Color(0, 0, 0, 255));

            // Element assignment:
            //   0 - text area
            //   1 - upper left border
            //   2 - upper border
            //   3 - upper right border
            //   4 - left border
            //   5 - right border
            //   6 - lower left border
            //   7 - lower border
            //   8 - lower right border

            SetRect(out rectangle, 14, 90, 241, 113);
            // The nine rectangles tile the area x 8..246, y 82..121, cut at x 14 and 241 and at y
            // 90 and 113, so corner pieces are 6 or 5 pixels wide and 8 pixels tall.
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.EditBox, 0, element);

            SetRect(out rectangle, 8, 82, 14, 90);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.EditBox, 1, element);

            SetRect(out rectangle, 14, 82, 241, 90);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.EditBox, 2, element);

            SetRect(out rectangle, 241, 82, 246, 90);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.EditBox, 3, element);

            SetRect(out rectangle, 8, 90, 14, 113);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.EditBox, 4, element);

            SetRect(out rectangle, 241, 90, 246, 113);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.EditBox, 5, element);

            SetRect(out rectangle, 8, 113, 14, 121);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.EditBox, 6, element);

            SetRect(out rectangle, 14, 113, 241, 121);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.EditBox, 7, element);

            SetRect(out rectangle, 241, 113, 246, 121);
            element.SetTexture(this.controlsTexture, rectangle);
            this.AddElement(ExUIControlType.EditBox, 8, element);

            #endregion

            #region ExUIListBox

            // Element assignment:
            //   0 - Background texture
            //   1 - selection texture

            SetRect(out rectangle, 13, 123, 241, 160);
            // The list box background reuses the combo box index 2 rectangle with black text;
            // index 1 covers x 16..240, y 166..183 with white text.
            element.SetTexture(this.controlsTexture, rectangle);
            element.SetFont(this.font, new Color(0, 0, 0, 255));
            this.AddElement(ExUIControlType.ListBox, 0, element);

            SetRect(out rectangle, 16, 166, 240, 183);
            element.SetTexture(this.controlsTexture, rectangle);
            element.SetFont(this.font, new Color(255, 255, 255, 255));
            this.AddElement(ExUIControlType.ListBox, 1, element);

            #endregion
        }
    }
}
