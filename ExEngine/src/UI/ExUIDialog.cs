/*
 * Groups UI controls under one scene node, passes each mouse event to every control in the order
 * the controls were added, and builds controls through typed Add methods. Each Add method creates
 * a control and sets its id, text, location, size and flags. AddControl then initialises it: the
 * control gets its position as its index, receives the theme elements for its type, creates its
 * renderables and runs OnInit, and only after that is it stored and its node attached. Slider and
 * check box refresh their rects and nodes at the end because their value or state is set around
 * that initialisation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ExEngine.SceneGraph;

namespace ExEngine.UI
{
    public class ExUIDialog
    {
        private ExNode node;

        private TimeSpan timeLastRefresh;

        private float width;

        private float height;

        private Color colorTopLeft;

        private Color colorTopRight;

        private Color colorBottomLeft;

        private Color colorBottomRight;

        /// <summary>
        /// Neighbours in a ring of dialogs; a new dialog is linked to itself in both directions.
        /// </summary>
        private ExUIDialog nextDialog;

        private ExUIDialog prevDialog;

        public ExNode Node { get { return node; } }

        public float X { get { return node.GetLocalTranslate().X; } set { node.SetLocalTranslateX(value); } }

        public float Y { get { return node.GetLocalTranslate().Y; } set { node.SetLocalTranslateY(value); } }

        public float Width { get { return width; } set { width = value; } }

        public float Height { get { return height; } set { height = value; } }

        /// <summary>
        /// Insertion order here is both the event dispatch order and the source of each control's
        /// Index.
        /// </summary>
        private List<ExUIControl> controls = new List<ExUIControl>();

        public ExUIDialog()
        {
            node = new ExNode("ExUIDialog");
            // X and Y write into the node's local translation, so the node has to be created
            // first.
            X = 0f;
            Y = 0f;
            Width = 0f;
            Height = 0f;
            colorTopLeft = Color.Black;
            colorTopRight = Color.Black;
            colorBottomLeft = Color.Black;
            colorBottomRight = Color.Black;
            timeLastRefresh = new TimeSpan(0L);
            nextDialog = this;
            prevDialog = this;
        }

        public void OnMouseUpdate(int mouseX, int mouseY, MouseState mouseState)
        {
            // No hit test happens here; every control receives every event and decides for itself
            // whether it applies.
            for (int i = 0; i < controls.Count; i++)
            {
                controls[i].OnMouseUpdate(mouseX, mouseY, mouseState);
            }
        }

        public void OnMouseMove(int mouseX, int mouseY, MouseState mouseState)
        {
            for (int i = 0; i < controls.Count; i++)
            {
                controls[i].OnMouseMove(mouseX, mouseY, mouseState);
            }
        }

        public void OnMouseDown(int mouseX, int mouseY, MouseState mouseState)
        {
            for (int i = 0; i < controls.Count; i++)
            {
                controls[i].OnMouseDown(mouseX, mouseY, mouseState);
            }
        }

        public void OnMouseUp(int mouseX, int mouseY, MouseState mouseState)
        {
            for (int i = 0; i < controls.Count; i++)
            {
                controls[i].OnMouseUp(mouseX, mouseY, mouseState);
            }
        }

        private bool AddControl(ExUIControl control)
        {
            if (!InitControl(control))
            {
                // A failed initialisation throws; InitControl reports failure only for a null
                // control.
                throw new Exception("Unable to initialize control");
            }

            controls.Add(control);
            // The control joins both the event list and the dialog's scene node.
            node.AttachChild(control.Node);
            return true;
        }

        private bool InitControl(ExUIControl control)
        {
            if (control == null)
            {
                return false;
            }

            // Index is the count before the add, so controls are numbered 0, 1, 2 and so on in the
            // order they are added.
            control.Index = (uint)controls.Count;

            ExUITheme theme = ExSingleton<ExUI>.Instance.Theme;
            // Only the first holder whose type matches is used, and element j of that holder goes
            // into slot j of the control.
            for (int i = 0; i < theme.ElementHolders.Count; i++)
            {
                ExUIElementHolder holder = theme.ElementHolders[i];
                if (holder.ControlType == control.Type)
                {
                    for (int j = 0; j < holder.Element.Count; j++)
                    {
                        control.SetElement(j, holder.Element[j]);
                    }
                    break;
                }
            }

            // Renderables are built only after the theme elements are in place, and OnInit runs
            // last.
            control.CreateRenderables();
            control.OnInit();
            return true;
        }

        public bool AddStatic(int Id, string text, int x, int y, int width, int height, bool isDefault, out ExUIStatic created)
        {
            created = new ExUIStatic(this);
            created.Id = Id;
            created.WindowText = text;
            created.SetLocation(x, y);
            created.SetSize(width, height);
            created.IsDefault = isDefault;

            if (!AddControl(created))
            {
                return false;
            }

            return true;
        }

        public bool AddButton(int Id, string text, int x, int y, int width, int height, Keys hotkey, bool isDefault, out ExUIButton created)
        {
            created = new ExUIButton(this);
            created.Id = Id;
            created.WindowText = text;
            created.SetLocation(x, y);
            created.SetSize(width, height);
            created.Hotkey = hotkey;
            created.IsDefault = isDefault;

            if (!AddControl(created))
            {
                return false;
            }

            return true;
        }

        public bool AddSlider(int Id, int x, int y, int width, int height, int min, int max, int value, bool isDefault, out ExUISlider created)
        {
            created = new ExUISlider(this);
            created.Id = Id;
            created.SetLocation(x, y);
            created.SetSize(width, height);
            created.IsDefault = isDefault;
            created.SetRange(min, max);
            created.SliderValue = value;

            if (!AddControl(created))
            {
                return false;
            }

            // Layout is recomputed after initialisation so that it reflects the range and value
            // set above.
            created.UpdateRectsAndNodes();
            return true;
        }

        public bool AddCheckBox(int Id, string text, int x, int y, int width, int height, bool boxChecked, Keys hotkey, bool isDefault, out ExUICheckBox created)
        {
            created = new ExUICheckBox(this);
            created.Id = Id;
            created.WindowText = text;
            created.SetLocation(x, y);
            created.SetSize(width, height);
            created.Hotkey = hotkey;
            created.IsDefault = isDefault;

            if (!AddControl(created))
            {
                return false;
            }

            // The state is applied after initialisation and raises a change event marked as not
            // from input; UpdateRectsAndNodes then sets the overlay's visibility to match.
            created.Checked = boxChecked;
            created.UpdateRectsAndNodes();
            return true;
        }

        /// <summary>
        /// Writes all four edges from pixel coordinates, so every field of the out parameter is
        /// assigned.
        /// </summary>
        private void SetRect(out ExUIRectangle rectTexture, int pxLeft, int pxTop, int pxRight, int pxBottom)
        {
            rectTexture.Left = pxLeft;
            rectTexture.Right = pxRight;
            rectTexture.Top = pxTop;
            rectTexture.Bottom = pxBottom;
        }
    }
}
