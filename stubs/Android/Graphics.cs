// Stand-in for the Android API (Mono.Android): Android.Graphics, doing its work through SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public class Bitmap
	{
		public enum Config { Argb8888 }
		public enum CompressFormat { Png }

		internal SKBitmap skBitmap;

		internal Bitmap(SKBitmap skBitmap)
		{
			this.skBitmap = skBitmap;
		}

		public int Width { get { return skBitmap.Width; } }
		public int Height { get { return skBitmap.Height; } }

		// Android's colour int: ARGB, alpha in the top byte
		public int GetPixel(int x, int y)
		{
			return (int)(uint)skBitmap.GetPixel(x, y);
		}

		// A copy that a Canvas can draw into
		public Bitmap Copy(Config config, bool isMutable)
		{
			return new Bitmap(skBitmap.Copy(SKColorType.Rgba8888));
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			return skBitmap.Encode(stream, SKEncodedImageFormat.Png, quality);
		}
	}

	public static class BitmapFactory
	{
		// GIF, PNG and the other formats that Skia reads; null for bytes that don't decode
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			SKBitmap skBitmap = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
			return skBitmap == null ? null : new Bitmap(skBitmap);
		}
	}

	public struct Color
	{
		internal uint argb;

		public static Color Black { get { return new Color { argb = 0xFF000000 }; } }
		public static Color Red { get { return new Color { argb = 0xFFFF0000 }; } }
	}

	public class Rect
	{
		public int Left, Top, Right, Bottom;

		public Rect(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	public class Paint
	{
		// In the order of SkiaSharp's SKPaintStyle
		public enum Style { Fill, Stroke }

		internal Style style;
		public float StrokeWidth;
		public Color Color = Color.Black;

		public void SetStyle(Style style)
		{
			this.style = style;
		}
	}

	public class Canvas
	{
		SKCanvas skCanvas;

		public Canvas(Bitmap bitmap)
		{
			skCanvas = new SKCanvas(bitmap.skBitmap);
		}

		public void DrawRect(Rect rect, Paint paint)
		{
			using (var skPaint = new SKPaint { Style = (SKPaintStyle)paint.style, StrokeWidth = paint.StrokeWidth, Color = new SKColor(paint.Color.argb) })
			{
				skCanvas.DrawRect(new SKRect(rect.Left, rect.Top, rect.Right, rect.Bottom), skPaint);
			}
			skCanvas.Flush();
		}
	}
}
