/*
 * Calls WeatherAlarmService directly in the test process. Before each test the constructor points
 * HOME at a new temporary folder, so saved values start empty, and clears XDG_CONFIG_HOME so no
 * user-dirs file moves the Personal folder. It also sends HttpClient through the shared test
 * server with its frames emptied, so downloads fail until a test adds one, and captures standard
 * output, where the notification stub prints.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Android.Graphics;
using WeatherAlarm;
using Xunit;
using static TestRadarServer;

// HOME, the proxy and standard output belong to the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ServiceTests
{
	/// <summary>
	/// Shared by all tests, and its request log is never cleared, so checks look for one request or
	/// at the last.
	/// </summary>
	static readonly TestRadarServer server = new TestRadarServer();
	readonly WeatherAlarmService service = new WeatherAlarmService();
	readonly StringWriter notifications = new StringWriter();

	public ServiceTests()
	{
		// The app's files go to the Personal folder: $HOME/Documents where no XDG user-dirs file moves it
		string home = Directory.CreateTempSubdirectory().FullName;
		Directory.CreateDirectory(System.IO.Path.Combine(home, "Documents"));
		Environment.SetEnvironmentVariable("HOME", home);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
		HttpClient.DefaultProxy = new WebProxy(server.proxy);
		server.frames.Clear();
		Console.SetOut(notifications);
		service.OnBind(null);
	}

	[Fact]
	public void SetRectangleCentresTheSquareOnTheTapAndKeepsItInsideTheImage()
	{
		service.rainImage[0] = Decode(Frame(200, 100));

		// The square is 75 pixels, starting 37 before the tap: 100 − 37 = 63 and 50 − 37 = 13,
		// ending at 138 and 88.
		service.SetRectangle(100, 50);
		Assert.Equal((63, 13, 138, 88), (service.rectangleX1, service.rectangleY1, service.rectangleX2, service.rectangleY2));

		// Centring would give 153 to 228 and 58 to 133, past the 200 × 100 frame, so the square is
		// pushed back to end at 200 and 100.
		service.SetRectangle(190, 95);
		Assert.Equal((125, 25, 200, 100), (service.rectangleX1, service.rectangleY1, service.rectangleX2, service.rectangleY2));

		service.SetRectangle(201, 10);
		Assert.Equal((125, 25, 200, 100), (service.rectangleX1, service.rectangleY1, service.rectangleX2, service.rectangleY2));
	}

	[Fact]
	public void ImagesAreDifferentComparesEveryPixel()
	{
		Bitmap frame = Decode(Frame(50, 50));

		// The same size and pixels count as equal; one changed pixel, another height or a null
		// frame makes them different.
		Assert.False(service.ImagesAreDifferent(frame, Decode(Frame(50, 50))));
		Assert.True(service.ImagesAreDifferent(frame, Decode(Frame(50, 50, (49, 49, 1, 1, Yellow)))));
		Assert.True(service.ImagesAreDifferent(frame, Decode(Frame(50, 49))));
		Assert.True(service.ImagesAreDifferent(frame, null));
	}

	[Fact]
	public void GetPixelDifferenceCountsChangesInsideTheRectangleAndFiltersByColour()
	{
		Bitmap before = Decode(Frame(100, 100));
		Bitmap after = Decode(Frame(100, 100, (10, 10, 5, 2, Yellow), (20, 20, 1, 1, LightBlue), (90, 90, 5, 5, Yellow)));

		// The rectangle holds the 5 × 2 yellow patch and one light-blue pixel, 11 in all; the (90,
		// 90) patch is outside. Set to true, the last argument drops the light-blue pixel.
		Assert.Equal(11, service.GetPixelDifference(after, before, 0, 0, 50, 50, false));
		Assert.Equal(10, service.GetPixelDifference(after, before, 0, 0, 50, 50, true));
		// Rain that disappears counts too.
		Assert.Equal(10, service.GetPixelDifference(before, after, 0, 0, 50, 50, true));
	}

	[Fact]
	public void GetPixelDifferenceGivesTheMostForAMissingOrMismatchedFrame()
	{
		Bitmap frame = Decode(Frame(100, 100));

		// With no earlier frame every one of the 75 × 75 pixels counts; frames of other sizes give
		// int.MaxValue.
		Assert.Equal(75 * 75, service.GetPixelDifference(frame, null, 0, 0, 75, 75, false));
		Assert.Equal(int.MaxValue, service.GetPixelDifference(frame, Decode(Frame(100, 90)), 0, 0, 75, 75, false));
	}

	[Fact]
	public void SavedValuesComeBackInAFreshService()
	{
		DateTime time = new DateTime(2026, 12, 13, 10, 30, 15);
		service.rainImage[0] = Decode(Frame(80, 80));
		service.rainImage[1] = Decode(Frame(80, 80, (5, 5, 1, 1, Yellow)));
		service.rainImageDateTime[1] = time;
		service.rectangleX1 = 3;
		service.rectangleY1 = 4;
		service.rectangleX2 = 78;
		service.rectangleY2 = 79;
		service.radarURLIndex = 5;
		service.loadOverWIFIOnly = false;
		service.moderateHeavyRainOnly = false;
		// Saved under this test's HOME and read back by the fresh service; frame 1 returns pixel
		// for pixel, and the unset frame 2 stays null.
		service.SaveValues();

		var restarted = new WeatherAlarmService();
		restarted.LoadSavedValues();

		Assert.Equal((3, 4, 78, 79, 5), (restarted.rectangleX1, restarted.rectangleY1, restarted.rectangleX2, restarted.rectangleY2, restarted.radarURLIndex));
		Assert.False(restarted.loadOverWIFIOnly);
		Assert.False(restarted.moderateHeavyRainOnly);
		Assert.False(service.ImagesAreDifferent(service.rainImage[1], restarted.rainImage[1]));
		Assert.True(service.ImagesAreDifferent(restarted.rainImage[0], restarted.rainImage[1]));
		Assert.Null(restarted.rainImage[2]);
		Assert.Equal(time, restarted.rainImageDateTime[1]);
	}

	[Fact]
	public void LoadRainImagesKeepsNewFramesNewestFirstAndSkipsARepeat()
	{
		server.frames["IDR404.gif"] = Frame(60, 60);
		service.LoadRainImages();
		Bitmap first = service.rainImage[0];

		server.frames["IDR404.gif"] = Frame(60, 60, (50, 50, 2, 2, Yellow));
		// A changed frame goes to slot 0 and moves the earlier one to slot 1; the third, identical
		// download is not added, so slot 2 stays empty.
		service.LoadRainImages();
		Bitmap second = service.rainImage[0];
		service.LoadRainImages();

		Assert.NotNull(first);
		Assert.NotSame(first, second);
		Assert.Same(first, service.rainImage[1]);
		Assert.Null(service.rainImage[2]);
		Assert.Contains("http://www.bom.gov.au/radar/IDR404.gif", server.requests);
	}

	[Fact]
	public void RainIsDetectedWhenMoreThan56PixelsChangeInsideTheSquare()
	{
		// Each download is compared with the one before it: 56 changed pixels do not alert, and
		// the test takes the 20 × 20 patch at (80, 80) to lie outside the square.
		server.frames["IDR404.gif"] = Frame(100, 100);
		service.LoadRainImages();
		server.frames["IDR404.gif"] = Frame(100, 100, (0, 0, 56, 1, Yellow));
		service.LoadRainImages();
		server.frames["IDR404.gif"] = Frame(100, 100, (0, 0, 56, 1, Yellow), (80, 80, 20, 20, Yellow));
		service.LoadRainImages();
		Assert.DoesNotContain("Rain detected", notifications.ToString());

		server.frames["IDR404.gif"] = Frame(100, 100, (0, 0, 56, 1, Yellow), (80, 80, 20, 20, Yellow), (0, 1, 57, 1, Yellow));
		service.LoadRainImages();
		Assert.Contains("Weather Alarm Notification: Rain detected: " + service.rainImageDateTime[0].ToString("HH:mm:ss"), notifications.ToString());
	}

	[Fact]
	public void AFailedDownloadPostsANotice()
	{
		service.LoadRainImages();

		Assert.Contains("Weather Alarm Notification: Couldn't load radar image at ", notifications.ToString());
		Assert.Null(service.rainImage[0]);
	}

	[Fact]
	public void SetRadarNameClearsTheHistoryOnlyForAnotherRadar()
	{
		server.frames["IDR404.gif"] = Frame(60, 60);
		server.frames["IDR403.gif"] = Frame(60, 60, (1, 1, 1, 1, Yellow));
		service.LoadRainImages();
		service.rainImage[1] = Decode(Frame(60, 60, (2, 2, 1, 1, Yellow)));

		// The name of the current radar keeps the history; another name, matched ignoring case,
		// selects index 3, downloads its frame into slot 0 and clears slot 1.
		service.SetRadarName("ACT - 64 km Canberra Radar");
		Assert.NotNull(service.rainImage[1]);

		service.SetRadarName("act - 128 km canberra radar");
		Assert.Equal(3, service.radarURLIndex);
		Assert.EndsWith("/IDR403.gif", server.requests.ToArray()[^1]);
		Assert.False(service.ImagesAreDifferent(Decode(server.frames["IDR403.gif"]), service.rainImage[0]));
		Assert.Null(service.rainImage[1]);

		// A picked URL selects its own radar; text that matches nothing keeps the radar.
		service.SetRadarName("http://www.bom.gov.au/radar/IDR621.gif");
		service.SetRadarName("Nowhere Radar");
		Assert.Equal(357, service.radarURLIndex);
		Assert.EndsWith("/IDR621.gif", server.requests.ToArray()[^1]);
	}
}
