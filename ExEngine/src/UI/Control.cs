using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.SceneGraph;
using ExEngine.Graphics;
using ExEngine.Animation;

namespace ExEngine.UI
{
    /// <summary>
    /// Base class for UI controls.
    /// </summary>
    public abstract class ExUIControl
    {
        #region Protected properties

        /// <summary>
        /// The scene graph node for this control.
        /// </summary>
        protected ExNode node;

        /// <summary>
        /// The UI dialog containing this control.
        /// </summary>
        protected ExUIDialog dialog;

        /// <summary>
        /// The control's index in the parent dialog's control array.
        /// </summary>
        protected uint index;
        
        /// <summary>
        /// Array of controls associated with the control.
        /// </summary>
        protected List<ExUIElement> elements;
        
        /// <summary>
        /// ID number for the control. Set by the user.
        /// </summary>
        protected int id;               
        
        /// <summary>
        /// Pointer to user defined data.
        /// </summary>
        protected object userData;
        
        /// <summary>
        /// The hotkey value.
        /// </summary>
        protected Keys hotkey;           
        
        /// <summary>
        /// The type of control.
        /// </summary>
        protected ExUIControlType type;           

        /// <summary>
        /// Mouse over state.
        /// </summary>
        protected bool mouseOver;                   

        /// <summary>
        /// Has keyboard input focus state.
        /// </summary>
        protected bool hasFocus;                     

        /// <summary>
        /// Is the default control?
        /// </summary>
        protected bool isDefault;      
        
        /// <summary>
        /// Is this control enabled?
        /// </summary>
        protected bool enabled;                      

        /// <summary>
        /// Width of the control.
        /// </summary>
        protected float width;           
        
        /// <summary>
        /// Height of the control.
        /// </summary>
        protected float height;

        /// <summary>
        /// Control's bounding rectangle is specified by the client
        /// </summary>
        protected ExUIRectangle boundingBox;
        #endregion

        /// <summary>
        /// 控件状态改变时的响应
        /// </summary>
        public delegate void ControlEventHandler(ExUIControlType controlType, ExUIControl sender, bool fromInput);
        /// <summary>
        /// 控制状态改变Event Handler
        /// </summary>
        private ControlEventHandler controlChanged;
        /// <summary>
        /// 控制状态改变Event
        /// </summary>
        public event ControlEventHandler ControlChanged
        {
            add
            {
                controlChanged += value;
            }
            remove
            {
                controlChanged -= value;
            }
        }

        /// <summary>
        /// The scene graph node
        /// </summary>
        public ExNode Node
        {
            get { return node; }
        }
      
        #region Public properties

        /// <summary>
        /// Visibility status.
        /// </summary>
        public bool Visible
        {
            get { return !node.Hide; }
            set { node.Hide = !value; }
        }

        /// <summary>
        /// Mouse over status.
        /// </summary>
        public bool MouseOver
        {
            get { return mouseOver; }
        }

        /// <summary>
        /// Keyboard input focus.
        /// </summary>
        public bool HasFocus
        {
            get { return hasFocus; }
        }

        /// <summary>
        /// Is this the default control.
        /// </summary>
        public bool IsDefault
        {
            get { return isDefault; }
            set { isDefault = value; }
        }

        /// <summary>
        /// The id number of control.
        /// </summary>
        public int Id
        {
            get { return id; }
            set{ id = value; }
        }

        /// <summary>
        /// The type of control.
        /// </summary>
        public ExUIControlType Type
        {
            get { return type; }
        }
            
        /// <summary>
        /// The hotkey for control.
        /// </summary>
        public Keys Hotkey
        {
            get { return hotkey; }
            set { hotkey = value; }
        }
	 
        /// <summary>
        /// The user data
        /// </summary>
        public object UserData
        {
            get { return userData; }
            set { userData = value; }
        }

        /// <summary>
        /// The status of whether this control is enabled.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>
        /// The left ccordinate of this control.
        /// </summary>
        public float X
        {
            get { return node.GetLocalTranslate().X; }
            set 
            { 
                node.SetLocalTranslateX(value);
                UpdateRectsAndNodes(); 
            }
        }

        /// <summary>
        /// The top ccordinate of this control.
        /// </summary>
        public float Y
        {
            get { return node.GetLocalTranslate().Y; }
            set 
            {
                node.SetLocalTranslateY(value);
                UpdateRectsAndNodes(); 
            }
        }

        /// <summary>
        /// The width of this control.
        /// </summary>
        public float Width
        {
            get { return width; }
            set 
            { 
                width = value;
                UpdateRectsAndNodes(); 
            }
        }

        /// <summary>
        /// The height of this control.
        /// </summary>
        public float Height
        {
            get { return height; }
            set 
            { 
                height = value;
                UpdateRectsAndNodes(); 
            }
        }

        /// <summary>
        /// The dialog containing this control
        /// </summary>
        public ExUIDialog Dialog
        {
            get { return dialog; }
        }

        /// <summary>
        /// The control's index in the parent dialog's control array.
        /// </summary>
        public uint Index
        {
            get { return index; }
            set { index = value; }
        }
	 

        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a control with by associated the dialog and set some default properties values for control.
        /// </summary>
        /// <param name="dialog">The dialog containning the control.</param>
        public ExUIControl(ExUIDialog dialog)
        {
            // The node is named before type is assigned, so the name always carries the enum's
            // default value, not Button or a subclass type.
            this.node = new ExNode("ExUIControl_" + type.ToString());
            // Subclasses overwrite this after the base constructor returns; Button is only the
            // fallback.
            this.type = ExUIControlType.Button;
            this.dialog = dialog;
            this.id = 0;
            this.index = 0;
            this.userData = null;

            this.enabled = true;
            // Visible writes through to node.Hide, so this line must stay after the node is
            // created above.
            this.Visible = true;

            this.mouseOver = false;
            this.hasFocus = false;
            this.isDefault = false;

            // Each of these setters calls UpdateRectsAndNodes, which calls the virtual UpdateNodes
            // and UpdateRects; overrides therefore run before the subclass constructor body and
            // before elements and boundingBox below are assigned.
            this.X = 0;
            this.Y = 0;
            this.Width = 0;
            this.Height = 0;

            // Created after the position and size setters, so an override of UpdateRects or
            // UpdateNodes that touches elements or boundingBox during construction sees null.
            this.elements = new List<ExUIElement>();
            this.boundingBox = new ExUIRectangle();
            this.boundingBox.Empty();
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Changes the location of the control.
        /// </summary>
        /// <param name="x">The left coordinate of the control.</param>
        /// <param name="y">The top coordinate of the control.</param>
        public void SetLocation(int x, int y)
        {
            // Each property setter already refreshes rects and nodes, so a location change runs
            // the refresh three times; harmless but repeated.
            this.X = x;
            this.Y = y;
            UpdateRectsAndNodes();
        }

        /// <summary>
        /// Changes the size of the control.
        /// </summary>
        /// <param name="width">The width of control.</param>
        /// <param name="height">The height of control.</param>
        public void SetSize(int width, int height)
        {
            // As with SetLocation, the setters refresh once each and the explicit call below
            // refreshes a third time.
            this.Width = width;
            this.Height = height;
            UpdateRectsAndNodes();
        }

        /// <summary>
        /// Sets the element of the control at the specified index.
        /// </summary>
        /// <param name="index">The index of the element in the control, specified by client.</param>
        /// <param name="uiElement">The UI element containing the data to copy.</param>
        public void SetElement(int index, ExUIElement uiElement)
        {
            // Pads the list with blank elements up to index, so setting index 3 on an empty list
            // adds four entries and then replaces the last; a negative index throws on the
            // assignment below.
            for (int i = elements.Count; i <= index; i++)
            {
                ExUIElement t = new ExUIElement();
                elements.Add(t);
            }

            // A clone is stored, so later changes to the caller's element do not reach the
            // control.
            elements[index] = uiElement.Clone();
        }

        /// <summary>
        /// Retrieves the element of the control at the specified index.
        /// </summary>
        /// <param name="index">index of the element in the control, specified by client.</param>
        /// <returns>The UI element at the specified index.</returns>
        public ExUIElement GetElement(int index)
        {
            // No padding here: an index at or past Count throws.
            return elements[index];
        }

        /// <summary>
        /// Sets the forcecolor of the element at the specified index.
        /// </summary>
        /// <param name="color">The Color for the text element.</param>
        public void SetTextColor(Color color)
        {
            throw new Exception("Not implemented");
        }
        #endregion

        #region Virtual methods
        /// <summary>
        /// Initialize the bounding box recs of control after position or size changed.
        /// </summary>
        protected virtual void UpdateRects()
        {
            // The rectangle is stored as left, top, right, bottom; for X 10, Y 20, Width 100,
            // Height 30 it is 10, 20, 110, 50.
            boundingBox.SetRect(X, Y, X + Width, Y + Height);
        }

        /// <summary>
        /// Initialize the scene nodes of control after position or size changed.
        /// </summary>
        protected virtual void UpdateNodes()
        { 
        }

        /// <summary>
        /// Rects are refreshed before nodes so UpdateNodes overrides can read the new bounding box.
        /// </summary>
        public void UpdateRectsAndNodes()
        {
            UpdateRects();
            UpdateNodes();
        }

        /// <summary>
        /// Determines whether a point is in the bounding rectangle of the control.
        /// </summary>
        /// <param name="x">The horizontal logical coordinate of the control.</param>
        /// <param name="y">The vertical logical coordinate of the control.</param>
        /// <returns>The point  is in the bounding rectangle of the control or not.</returns>
        public virtual bool ContainsPoint(float x, float y)
        {
            return boundingBox.ContainsPoint(x, y);
        }

        /// <summary>
        /// Handles messages when mouse moved.
        /// </summary>
        /// <param name="mouseX">The horizontal coordinate of the mouse cursor.</param>
        /// <param name="mouseY">The vertical coordinate of the mouse cursor.</param>
        public virtual void OnMouseMove(int mouseX, int mouseY, MouseState mouseState)
        {
            // Over and out fire only on a change of state, not on every move inside or outside the
            // control.
            if ((ContainsPoint(mouseX, mouseY)))
            {
                if (!mouseOver)
                {
                    mouseOver = true;
                    OnMouseOver(mouseX, mouseY, mouseState);
                }
            }
            else
            {
                if (mouseOver)
                {
                    mouseOver = false;
                    OnMouseOut(mouseX, mouseY, mouseState);
                }
            }
        }

        /// <summary>
        /// Process new mouse pos in this control
        /// </summary>
        public virtual void OnMouseUpdate(int mouseX, int mouseY, MouseState mouseState)
        {

        }
        /// <summary>
        /// Handles when mouse over control.
        /// </summary>
        /// <param name="mouseX">The horizontal coordinate of the mouse cursor.</param>
        /// <param name="mouseY">The vertical coordinate of the mouse cursor.</param>
        public virtual void OnMouseOver(int mouseX, int mouseY, MouseState mouseState)
        {
 
        }
        /// <summary>
        /// When mouse leaves out the control
        /// </summary>
        public virtual void OnMouseOut(int mouseX, int mouseY, MouseState mouseState)
        {
 
        }
        /// <summary>
        /// when mouse button pressed
        /// </summary>
        public virtual void OnMouseDown(int mouseX, int mouseY, MouseState mouseState)
        { 

        }
        /// <summary>
        /// when mouse button released.
        /// </summary>
        public virtual void OnMouseUp(int mouseX, int mouseY, MouseState mouseState)
        {
 
        }

        /// <summary>
        /// 控件初始化。用于控件初始化后的状态3刷新。
        /// </summary>
        public virtual void OnInit()
        {

        }
        /// <summary>
        /// Refreshes the control, sets mouse over and has focus status false, releases all refreshs all elements for this control.
        /// </summary>
        public virtual void Refresh()
        {
            // Clears state without firing OnMouseOut, so a control that was hovered gets no out
            // notification.
            mouseOver = false;
            hasFocus = false;
            foreach (ExUIElement e in elements)
            {
                e.Refresh();
            }
        }

        /// <summary>
        /// Creates renderable nodes for control elements after bounding rectangle changed.
        /// </summary>
        public abstract void CreateRenderables();
        #endregion

        /// <summary>
        /// 触发控件状态改变事件。
        /// </summary>
        protected void FireControlChangedEvent(ExUIControlType controlType, ExUIControl control, bool fromInput)
        {
            // The delegate is copied to no local, so a handler removed on another thread between
            // the test and the call could leave it null.
            if (controlChanged != null)
                controlChanged(controlType, control, fromInput);
        }
    }

    /// <summary>
    /// A static display control that can display text in a specified font
    /// </summary>
    public class ExUIStatic : ExUIControl
    {
        #region Private properties
        /// <summary>
        /// Text display by the control.
        /// </summary>
        private string windowText;             

        /// <summary>
        /// The index of element containning the text in the control.
        /// </summary>
        private int windowTextIndex = -1;         
        #endregion
        #region Public properties

        /// <summary>
        /// The text display by this control.
        /// </summary>
        public virtual string WindowText
        {
            get { return windowText; }
            set { SetWindowTextInternal(value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a static control by associated the dialog and set some default properties values for control.
        /// </summary>
        /// <param name="dialog">The dialog containning the control.</param>
        public ExUIStatic(ExUIDialog dialog)
            : base(dialog)
        {
            this.type = ExUIControlType.Static;
            this.dialog = dialog;
            this.windowText = "";
            // Removes any elements the base class created; a theme element must be set at index 0
            // with SetElement before CreateRenderables, which reads elements[0].
            this.elements.Clear();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Creates renderable nodes for control elements after bounding rectangle changed.
        /// </summary>
        public override void CreateRenderables()
        {
            // Throws if no element was set; the element itself is not used further here.
            ExUIElement element = elements[0];

            ExUITheme theme = ExUI.Instance.Theme;

            // create text node
            ExTextNode textNode = new ExTextNode("ExTextNode", theme.Font, windowText, true, ExTextHint.TextPx, ExUI.Instance.ElementPivotHint,
                ExUI.Instance.LeftToRight == ExAxisOrientation.Negative ? true : false,
                ExUI.Instance.BottomToTop == ExAxisOrientation.Negative ? true : false);
            // Text is drawn without depth test or depth writes and from both sides, so it always
            // shows over the scene regardless of draw order or axis flips.
            textNode.SetRenderState(ExRenderState.DoubleSided, true);
            textNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            textNode.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            // The child index is kept so the text node can be found again; until this runs,
            // windowTextIndex is -1 and setting text only stores the string.
            windowTextIndex = node.AttachChild(textNode);

            // Gives subclass UpdateNodes overrides a chance to place the new text node.
            UpdateRectsAndNodes();
        }
        #endregion

        #region Virtual methods
        public override bool ContainsPoint(float x, float y)
        {
            // Static text never reports a hit, so it never becomes mouse-over and never takes
            // clicks.
            return false;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Internal probably method to avoid the client called virtual method.
        /// </summary>
        /// <param name="text">The text be set to control.</param>
        public  void SetWindowTextInternal(string text)
        {
            windowText = text;
            // The local named node shadows the control's node field within this method.
            ExTextNode node = GetTextNode();
            // Before CreateRenderables the text is only stored; it is applied when the text node
            // is built from windowText.
            if (node != null)
            {
                node.SetText(windowText,
                    ExUI.Instance.LeftToRight == ExAxisOrientation.Negative ? true : false,
                    ExUI.Instance.BottomToTop == ExAxisOrientation.Negative ? true : false);
                UpdateRectsAndNodes();
            }
        }

        /// <summary>
        /// Gets the text node.
        /// </summary>
        protected ExTextNode GetTextNode()
        {
            if (windowTextIndex >= 0)
            {
                // Returns null if the child at that index is not a text node.
                ExTextNode textNode = node.GetChild(windowTextIndex) as ExTextNode;
                return textNode;
            }
            else
                return null;
        }
        #endregion
    }
   
   
}
