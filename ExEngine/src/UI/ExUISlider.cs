/*
 * Horizontal integer slider with a range (default 0–100, value 50) and a square thumb placed
 * inside the control's bounding box. The property, SetRange and mouse input all set the value
 * through SetValueInternal. It clamps to the range, rebuilds the rectangles and nodes, and raises
 * the control-changed event only when the value changes. CreateRenderables attaches two texture
 * cards, bar then thumb, built from the first two elements.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace ExEngine.UI
{
  public class ExUISlider : ExUIControl
  {
    #region Constant and Static Fields
    #endregion
    #region Field Region
    protected int sliderValue;
    protected int min;
    protected int max;
    protected int buttonX;
    protected bool pressed;
    private int sliderBarIndex = -1;
    private int sliderValueIndex = -1;
    protected ExUIRectangle rectButton;
    #endregion
    #region Property Region
    public int SliderValue
    {
      set
      {
        SetValueInternal(value, false);
      }
      get
      {
        return sliderValue;
      }
    }
    public int Min
    {
      get
      {
        return min;
      }
    }
    public int Max
    {
      get
      {
        return max;
      }
    }
    #endregion
    #region Constructor Region
    public ExUISlider(ExUIDialog dialog)
      : base(dialog)
    {
      type = ExUIControlType.Slider;
      this.dialog = dialog;
      min = 0;
      max = 100;
      sliderValue = 50;
      pressed = false;
    }


    #endregion
    #region Method Region
    public override bool ContainsPoint(float x, float y)
    {
      return boundingBox.ContainsPoint(x, y) || rectButton.ContainsPoint(x, y);
    }

    protected override void UpdateRects()
    {
      base.UpdateRects();

      // The thumb is a square as wide as the bar is tall, centred on the value's x. For example, a
      // box at Left 0, 200 wide and 20 high, with value 75 of 0–100, gives buttonX 150 and a thumb
      // spanning 140–160.
      rectButton = boundingBox;
      rectButton.Right = rectButton.Left + rectButton.Height;
      rectButton.OffsetRect(-rectButton.Width / 2, 0);

      buttonX = (int)(((sliderValue - min) * boundingBox.Width) / (max - min));
      rectButton.OffsetRect(buttonX, 0);
    }

    protected override void UpdateNodes()
    {
      if (sliderValueIndex >= 0)
      {
        // Moves only the thumb card, along x, relative to the control node.
        node.GetChild(sliderValueIndex).SetLocalTranslateX(buttonX - (int)rectButton.Width / 2);
      }
    }

    public override void CreateRenderables()
    {
      // Uses elements 0 and 1. The stored child indices let UpdateNodes find the thumb card later.
      sliderBarIndex = CreateTextureCard(elements[0], boundingBox);
      sliderValueIndex = CreateTextureCard(elements[1], rectButton);
    }

    private int CreateTextureCard(ExUIElement uiElement, ExUIRectangle rect)
    {
      ExUITheme theme = ExUI.Instance.Theme;
      Vector2 downLeftOffset = new Vector2(0, 0);
      Vector2 offsetSize = new Vector2(rect.Width, rect.Height);
      Vector2 texDownLeft = new Vector2(uiElement.RectTexture.Left, uiElement.RectTexture.Bottom);
      Vector2 texTopRight = new Vector2(uiElement.RectTexture.Right, uiElement.RectTexture.Top);
      float temp;
      // A negative axis swaps the quad's two coordinates on that axis. For example, a width of 200
      // turns X from 0 and 200 into 200 and 0. The Y branch swaps 0 and the height in the same
      // way.
      if (ExUI.Instance.LeftToRight == ExAxisOrientation.Negative)
      {
        temp = downLeftOffset.X + offsetSize.X;
        downLeftOffset.X = temp - downLeftOffset.X;
        offsetSize.X = temp - offsetSize.X;
      }

      if (ExUI.Instance.BottomToTop == ExAxisOrientation.Negative)
      {
        temp = downLeftOffset.Y;
        downLeftOffset.Y = offsetSize.Y;
        offsetSize.Y = temp;
      }
      ExTextureCardNode textureCard;
      textureCard = new ExTextureCardNode("ExTextureCardNode_Slider", theme.Texture,
        downLeftOffset, offsetSize, 0.0f, texDownLeft, texTopRight, ExTextureCardHint.None,
        ExUI.Instance.ElementPivotHint);
      textureCard.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
      textureCard.SetRenderState(ExRenderState.DepthBufferEnable, false);
      textureCard.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
      return node.AttachChild(textureCard);
    }

    public override void OnMouseDown(int mouseX, int mouseY, MouseState mouseState)
    {
      if (mouseState.LeftButton == ButtonState.Pressed)
      {
        // A click on the thumb starts a drag. A click anywhere on the bar also jumps the value to
        // that x, so one click can do both.
        if (rectButton.ContainsPoint((float)mouseX, (float)mouseY))
        {
          pressed = true;
        }
        if (boundingBox.ContainsPoint((float)mouseX, (float)mouseY))
        {
          SetValueInternal(ValueFromPos(mouseX), true);
        }
      }
    }

    public override void OnMouseUp(int mouseX, int mouseY, MouseState mouseState)
    {
      // Releasing the left button ends any drag.
      if (mouseState.LeftButton == ButtonState.Released) { pressed = false; }
    }

    public override void OnMouseUpdate(int mouseX, int mouseY, MouseState mouseState)
    {
      if (pressed)
      {
        int v = ValueFromPos(mouseX);
        // A drag may move past either end of the bar, so the value is held inside the range.
        v = Math.Min(max, v);
        v = Math.Max(min, v);
        SetValueInternal(v, true);
      }
    }

    public void SetRange(int min, int max)
    {
      this.min = min;
      this.max = max;

      // Re-clamps the current value into the new range; for example, 50 under a new range of 0–40
      // becomes 40 and fires the event with fromInput false. The rectangles are rebuilt
      // explicitly, because an unchanged value returns early inside SetValueInternal.
      SetValueInternal(this.sliderValue, false);
      UpdateRectsAndNodes();
    }

    protected void SetValueInternal(int value, bool fromInput)
    {
      value = Math.Max(min, value);
      value = Math.Min(max, value);

      // An unchanged value does nothing: no layout update and no event.
      if (sliderValue == value) { return; }

      sliderValue = value;

      UpdateRectsAndNodes();

      FireControlChangedEvent(ExUIControlType.Slider, this, fromInput);
    }

    protected int ValueFromPos(int x)
    {
      float fValuePerPixel = (
        (float)(max - min) /
        boundingBox.Width
        );
      // Adds 0.5 before truncating to round to the nearest value. For example, range 0–100 over a
      // 200-pixel bar at Left 0 maps x 51 to 25.5 + 0.5 = 26. The result is not clamped here.
      return (int)(.5f + min + fValuePerPixel * (x - boundingBox.Left));
    }

    #endregion
  }
}
