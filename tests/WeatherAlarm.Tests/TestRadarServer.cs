using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.Graphics;
using SkiaSharp;

// A loopback radar server of the tests' own, reached through the proxy setting: it answers each
// request with the frame stored under the URL's file name, or 404, and counts the requests.
public class TestRadarServer
{
	public readonly ConcurrentDictionary<string, byte[]> frames = new ConcurrentDictionary<string, byte[]>();
	public readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
	public readonly string proxy;
	readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

	public TestRadarServer()
	{
		listener.Start();
		proxy = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
		new Thread(() =>
		{
			while (true)
			{
				Answer(listener.AcceptTcpClient());
			}
		}) { IsBackground = true }.Start();
	}

	void Answer(TcpClient client)
	{
		using (client)
		using (NetworkStream stream = client.GetStream())
		{
			var reader = new StreamReader(stream);
			string url = reader.ReadLine().Split(' ')[1];
			while (reader.ReadLine() != "")
			{
			}
			requests.Enqueue(url);
			bool found = frames.TryGetValue(url.Substring(url.LastIndexOf('/') + 1), out byte[] body);
			body = body ?? new byte[0];
			stream.Write(Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
			stream.Write(body);
		}
	}

	// Yellow is one of the ten moderate/heavy rain colours; light blue is light rain.
	public const uint Yellow = 0xFFFFFF00, LightBlue = 0xFFB4B4FF;

	// A white PNG frame with blocks of colour
	public static byte[] Frame(int width, int height, params (int x, int y, int width, int height, uint colour)[] blocks)
	{
		using (var bitmap = new SKBitmap(width, height))
		using (var canvas = new SKCanvas(bitmap))
		{
			canvas.Clear(SKColors.White);
			foreach (var block in blocks)
			{
				canvas.DrawRect(block.x, block.y, block.width, block.height, new SKPaint { Color = new SKColor(block.colour) });
			}
			return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
		}
	}

	public static Bitmap Decode(byte[] frame)
	{
		return BitmapFactory.DecodeByteArray(frame, 0, frame.Length);
	}
}
