/*
 * Helpers for building digit strings without per-call allocation and for fitting a texture to the
 * current viewport. AppendNum writes through a shared static digit table and a shared static
 * stack, so calls must not overlap. CalculateScale picks a uniform UI scale from how the texture's
 * width and height compare with the viewport's, then returns the texture size in viewport units.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.Graphics;

namespace GarteRio
{
	public class StateUtil
	{
		private static List<char> CHAR_NUM = new List<char>( 10 );
		private static Stack<int> STACK_NUM = new Stack<int>( 32 ); // Need 4-Bytes * 32!
	
		/// <summary>
		/// Builds the '0'–'9' table on first use; num must be 0–9 to index it.
		/// </summary>
		public static char GetChar( int num )
		{
			if ( CHAR_NUM.Count == 0 ) {
				char ch = '0';
				for ( int i=0; i!=10; ++i ) {
					CHAR_NUM.Add( ch++ );
				}
			}

			return CHAR_NUM[ num ];
		}

		/// <summary>
		/// Pushes digits least significant first and pops them back out in reading order, e.g. 405
		/// pushes 5, 0, then 4 and appends "405"; num is expected to be non-negative.
		/// </summary>
		public static void AppendNum( StringBuilder stringBuilder, int num )
		{
			for ( ; num >= 10; num /= 10 ) {
				STACK_NUM.Push( num % 10 );
			}

			STACK_NUM.Push( num );

			while ( STACK_NUM.Count > 0 ) {
				stringBuilder.Append( GetChar( STACK_NUM.Pop() ) );
			}
		}

		public static Vector2 CalculateScale( Texture2D texture )
		{
			float scaleUI;
			return CalculateScale( texture, out scaleUI );
		}
		
		public static Vector2 CalculateScale( Texture2D texture, out float scaleUI )
		{
			return CalculateScale( texture.Width, texture.Height, out scaleUI );
		}
		
		public static Vector2 CalculateScale( int textureWidth, int textureHeight, out float scaleUI )
		{
			// 텍스처를 아래 조건식을 가정하고 출력

			// 1) screen.width < texture.width
			// 2) screen.height < texture.height
			// 3) screen.width == texture.width
			// 4) screen.height == texture.height
			
			Viewport viewport = ExSingleton<ExGraphics>.Instance.Viewport;
			// When both dimensions match, no branch fires and scaleUI stays 1.
			scaleUI = 1f;
			if ( viewport.Width < textureWidth ) {
				if ( viewport.Height < textureHeight ) {
					scaleUI = Math.Min( (float)textureWidth/(float)viewport.Width, (float)textureHeight/(float)viewport.Height );
				} else if ( viewport.Height > textureHeight ) {
					scaleUI = (float)textureHeight/(float)viewport.Height;
				}
			} else if ( viewport.Width == textureWidth ) {
				if ( viewport.Height < textureHeight ) {
					scaleUI = (float)textureHeight/(float)viewport.Height;
				} else if ( viewport.Height > textureHeight ) {
					scaleUI = (float)textureHeight/(float)viewport.Height;
				}
			} else {
				if ( viewport.Height < textureHeight ) {
					scaleUI = (float)textureHeight/(float)viewport.Height;
				} else if ( viewport.Height > textureHeight ) {
					scaleUI = Math.Max( (float)textureWidth/(float)viewport.Width, (float)textureHeight/(float)viewport.Height );
				}
			}
			
			// The ratio becomes a shrink or grow factor. E.g. a 1920×1080 texture on a 1280×720
			// viewport gives min(1.5, 1.5) = 1.5, inverted to about 0.667, so the result is
			// (1280/1280, 720/720) = (1, 1).
			scaleUI = 1f/scaleUI;
			return new Vector2( ( textureWidth*scaleUI ) / viewport.Width, ( textureHeight*scaleUI ) / viewport.Height );
		}
	}
}
