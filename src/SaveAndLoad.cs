/*
 * Stores text and PNG bitmaps as files with caller-given names in the app's personal folder and
 * reads them back. Every method swallows its exceptions. A failed save is silent, and a failed
 * load returns an empty string or null, so callers must treat those values as missing data.
 */
using System;
using System.IO;
using Android.Content;
using Android.Graphics;

public class SaveAndLoad
{	
	//Save and Load from and to designated file on phone
	public static void SaveText(string filename, string text)
	{
		try
		{	
			string baseDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

			File.WriteAllText(baseDir + "/" + filename, text);
		}
		catch
		{
		}
	}

	public static string LoadText(string filename)
	{
		try 
		{
			string baseDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

			return File.ReadAllText(baseDir + "/" + filename);
		}
		catch 
		{
			return "";
		}
	}
	
	public static void SaveBitmap(string filename, Bitmap bitmap)
	{
		try
		{
			string baseDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

			if (bitmap == null)
			{
				// A null bitmap deletes the file, so a later LoadBitmap finds nothing and returns
				// null instead of a stale image.
				File.Delete(baseDir + "/" + filename);

				return;
			}

			Byte[] bitmapData;

			using (var stream = new MemoryStream())
			{
				// PNG is lossless, so the quality argument of 0 does not reduce the saved pixels.
				bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
				
				bitmapData = stream.ToArray();
			}

			File.WriteAllBytes(baseDir + "/" + filename, bitmapData);
		}
		catch
		{
		}
	}
	
	public static Bitmap LoadBitmap(string filename)
	{
		try 
		{
			string baseDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			
			byte[] data = File.ReadAllBytes(baseDir + "/" + filename);
			
			return BitmapFactory.DecodeByteArray(data, 0, data.Length);
		}
		catch 
		{
			return null;
		}
	}
}
