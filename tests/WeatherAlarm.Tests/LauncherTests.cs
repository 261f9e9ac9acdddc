/*
 * Runs the launcher as a separate dotnet process per test, with a new temporary files folder and
 * its http_proxy set to the tests' radar server, then writes commands to its standard input.
 * Printed lines build up for the whole run in a locked buffer, so a check can match text printed
 * earlier. Until polls a condition for about 30 seconds, and tests check either the printed screen
 * or the settings files the app saves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Android.Graphics;
using Xunit;
using static TestRadarServer;

// The app started by the launcher, as a person starts it, downloading from the tests' own server.
public class LauncherTests : IDisposable
{
	readonly TestRadarServer server = new TestRadarServer();
	/// <summary>
	/// Given to the launcher as its files folder, so Saved reads the settings the app writes there.
	/// </summary>
	readonly string files = Directory.CreateTempSubdirectory().FullName;
	readonly StringBuilder output = new StringBuilder();
	Process app;

	void Start()
	{
		var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
		start.ArgumentList.Add(System.IO.Path.Combine(AppContext.BaseDirectory, "Launcher.dll"));
		start.ArgumentList.Add(files);
		start.Environment["http_proxy"] = server.proxy;
		app = Process.Start(start);
		app.OutputDataReceived += (sender, e) =>
		{
			lock (output)
			{
				output.Append(e.Data + "\n");
			}
		};
		app.BeginOutputReadLine();
	}

	void Send(string command)
	{
		app.StandardInput.WriteLine(command);
	}

	string Output()
	{
		lock (output)
		{
			return output.ToString();
		}
	}

	string Saved(string name)
	{
		string path = System.IO.Path.Combine(files, name);
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	static void Until(Func<bool> condition)
	{
		// At most 150 tries 200 ms apart, about 30 seconds; the condition is checked once more
		// inside Assert, so a timeout fails the test.
		for (int i = 0; i < 150 && !condition(); i++)
		{
			Thread.Sleep(200);
		}
		Assert.True(condition());
	}

	void ScreenShows(string text)
	{
		Until(() =>
		{
			// The screen prints only on request, so each try asks again and waits briefly for the
			// lines to arrive.
			Send("screen");
			Thread.Sleep(100);
			return Output().Contains(text);
		});
	}

	public void Dispose()
	{
		if (app != null && !app.HasExited)
		{
			app.Kill();
		}
	}

	[Fact]
	public void TheStartedAppShowsTheSavedSettingsAndTheFirstFrameWithTheSquare()
	{
		foreach (var (name, value) in new[] { ("rectangleX1", "10"), ("rectangleX2", "85"), ("rectangleY1", "20"), ("rectangleY2", "95"), ("radarURLIndex", "3"), ("loadOverWIFIOnly", "False"), ("moderateHeavyRainOnly", "True") })
		{
			File.WriteAllText(System.IO.Path.Combine(files, name), value);
		}
		server.frames["IDR403.gif"] = Frame(480, 480);
		Start();

		ScreenShows("DateTime: Image 1 at ");

		Assert.Contains("myAutoCompleteTextView: ACT - 128 km Canberra Radar\n", Output());
		Assert.Contains("WIFIOnly: [ ] Wi-Fi only\n", Output());
		Assert.Contains("ModerateHeavyRainOnly: [x] Moderate/heavy rain only\n", Output());
		string screen = Output().Split("myRadarImageView: ")[1].Split('\n')[0];
		byte[] shown = File.ReadAllBytes(screen);
		Bitmap radarImage = BitmapFactory.DecodeByteArray(shown, 0, shown.Length);
		// The test expects black on the saved square's left edge (x 10) and top edge (y 20), and
		// white at (50, 50) inside it.
		Assert.Equal(unchecked((int)0xFF000000), radarImage.GetPixel(10, 50));
		Assert.Equal(unchecked((int)0xFF000000), radarImage.GetPixel(50, 20));
		Assert.Equal(unchecked((int)0xFFFFFFFF), radarImage.GetPixel(50, 50));
	}

	[Fact]
	public void ATapOnTheRadarImageMovesTheSquareThereAndATapBelowItDoesNot()
	{
		Start();
		// A tap before the first frame does nothing; the radar box's two clicks then reload.
		ScreenShows("myAutoCompleteTextView: ACT - 64 km Canberra Radar");
		Send("tap 100 200");
		server.frames["IDR404.gif"] = Frame(480, 480);
		Send("click myAutoCompleteTextView");
		Send("click myAutoCompleteTextView");
		ScreenShows("DateTime: Image 1 at ");

		Send("tap 100 200");
		// The tap is relative to the image view: 100 − 37 = 63 and 200 − 37 = 163, for a 75-pixel
		// square.
		Until(() => Saved("rectangleX1") == "63" && Saved("rectangleY1") == "163");
		// This tap is below the 480-pixel-high frame, so the square must stay; quit then lets the
		// app exit before the files are read.
		Send("tap 100 550");
		Send("quit");
		app.WaitForExit();

		Assert.Equal(("63", "163", "138", "238"), (Saved("rectangleX1"), Saved("rectangleY1"), Saved("rectangleX2"), Saved("rectangleY2")));
	}

	[Fact]
	public void ACheckboxClickFlipsTheSettingAndSavesIt()
	{
		Start();
		ScreenShows("myAutoCompleteTextView: ACT - 64 km Canberra Radar");

		Send("click WIFIOnly");
		// With no saved settings both boxes start checked, so one click saves False, and the other
		// setting must be saved too, as True.
		Until(() => Saved("loadOverWIFIOnly") == "False" && Saved("moderateHeavyRainOnly") == "True");
		Send("click ModerateHeavyRainOnly");
		Until(() => Saved("moderateHeavyRainOnly") == "False");
		Send("click WIFIOnly");
		Until(() => Saved("loadOverWIFIOnly") == "True");
	}

	[Fact]
	public void WithWifiOnlyNothingIsDownloadedWithoutWifi()
	{
		Start();
		// The service's first download, and the two that the screen starts once bound
		Until(() => server.requests.Count == 3);

		Send("wifi off");
		Send("pick 64 km Canberra");
		Send("click myAutoCompleteTextView");
		Send("click myAutoCompleteTextView");
		ScreenShows("myAutoCompleteTextView: ACT - 64 km Canberra Radar");
		Thread.Sleep(500);

		Assert.Equal(3, server.requests.Count);
	}

	[Fact]
	public void ARadarBoxClickClearsItsTextOrFillsInTheRadarAndReloads()
	{
		Start();
		ScreenShows("myAutoCompleteTextView: ACT - 64 km Canberra Radar\n");
		Until(() => server.requests.Count == 3);

		Send("click myAutoCompleteTextView");
		ScreenShows("myAutoCompleteTextView: \n");
		Assert.Equal(3, server.requests.Count);

		lock (output)
		{
			// Earlier screen lines already hold the radar name, so they are dropped for the next
			// wait to mean anything.
			output.Clear();
		}
		Send("click myAutoCompleteTextView");
		ScreenShows("myAutoCompleteTextView: ACT - 64 km Canberra Radar\n");
		Until(() => server.requests.Count == 4);
	}

	[Fact]
	public void PickingARadarSwitchesToItAndDownloadsItsImage()
	{
		server.frames["IDR404.gif"] = Frame(480, 480);
		server.frames["IDR713.gif"] = Frame(480, 480, (0, 0, 10, 10, Yellow));
		Start();
		ScreenShows("DateTime: Image 1 at ");

		// Matching ignores case; index 39 is the 128 km Sydney radar, IDR713.gif.
		Send("pick 128 km sydney");

		Until(() => Saved("radarURLIndex") == "39");
		Assert.EndsWith("/IDR713.gif", server.requests.ToArray()[^1]);
		ScreenShows("myAutoCompleteTextView: NSW - 128 km Sydney Radar");
	}
}
