/*
 * Holds the look of one UI part: a texture with its source rectangle, a font, and per-state blend
 * colors for each. The SetTexture and SetFont overloads default the color to white. Refresh resets
 * both current colors to their Normal-state entries.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.UI
{
  public class ExUIElement
  {
    public Texture2D Texture;
    public ExSpriteFont Font;
    public ExUIRectangle RectTexture;

    public ExUIBlendColor TextureColor = new ExUIBlendColor();
    public ExUIBlendColor FontColor = new ExUIBlendColor();

    public ExUIElement() { }

    public ExUIElement Clone()
    {
      ExUIElement elemnet = new ExUIElement();

      // The color sets are cloned, so state changes on the copy stay separate. Texture and Font
      // are shared references.
      elemnet.TextureColor = TextureColor.Clone();
      elemnet.FontColor = FontColor.Clone();
      elemnet.Texture = Texture;
      elemnet.Font = Font;
      elemnet.RectTexture = RectTexture;
      return elemnet;
    }

    public void SetTexture(Texture2D texture, ExUIRectangle rectTexture)
    {
      SetTexture(texture, rectTexture, Color.White);
    }

    public void SetTexture(Texture2D texture, ExUIRectangle rectTexture, Color defaultTextureColor)
    {
      Texture = texture;
      RectTexture = rectTexture;
      TextureColor.Init(defaultTextureColor);
    }

    public void SetFont(ExSpriteFont font)
    {
      SetFont(font, Color.White);
    }

    public void SetFont(ExSpriteFont font, Color defaultFontColor)
    {
      Font = font;
      FontColor.Init(defaultFontColor);
    }

    public void Refresh()
    {
      TextureColor.Current = TextureColor.States[(int)ExUIControlState.Normal];
      FontColor.Current = FontColor.States[(int)ExUIControlState.Normal];
    }
  }
}
