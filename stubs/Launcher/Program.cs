// Launcher: plays Android's part for the app on a machine without Android. It gives the app a files
// folder of its own, launches its main activity on the UI thread and passes a person's commands,
// one a line on standard input, to it there.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Net;
using Android.Views;
using Android.Widget;
using WeatherAlarm;

class Program
{
	static void Main(string[] args)
	{
		// The app's files folder: the folder given, else one beside the launcher. .NET's Personal
		// folder is the XDG documents folder, which the XDG user-dirs file points there.
		string files = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "files"));
		string config = Directory.CreateDirectory(Path.Combine(files, ".config")).FullName;
		File.WriteAllText(Path.Combine(config, "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"" + files + "\"\n");
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);

		Activity activity = ActivityThread.Launch(typeof(Resource).Assembly.GetTypes().First(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));

		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			string[] words = line.Trim().Split(' ', 2);
			ActivityThread.Send(() => Command(activity, words[0], words.Length > 1 ? words[1] : ""));
		}

		ActivityThread.Destroy(activity);
		Environment.Exit(0);
	}

	static void Command(Activity activity, string command, string argument)
	{
		switch (command)
		{
			case "tap":
				int[] point = argument.Split(' ').Select(int.Parse).ToArray();
				View radarImage = activity.FindViewById<View>(Resource.Id.myRadarImageView);
				radarImage.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, point[0], point[1], 0));
				radarImage.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, point[0], point[1], 0));
				break;
			case "click":
				FieldInfo id = typeof(Resource.Id).GetField(argument);
				if (id == null)
				{
					Console.WriteLine("No view " + argument);
					break;
				}
				activity.FindViewById<View>((int)id.GetValue(null)).PerformClick();
				break;
			case "pick":
				AutoCompleteTextView radarBox = activity.FindViewById<AutoCompleteTextView>(Resource.Id.myAutoCompleteTextView);
				int count = radarBox.Adapter == null ? 0 : radarBox.Adapter.Count;
				int position = Enumerable.Range(0, count).FirstOrDefault(i => radarBox.Adapter.GetItem(i).ToString().Contains(argument, StringComparison.OrdinalIgnoreCase), -1);
				if (position < 0)
				{
					Console.WriteLine("No suggestion contains " + argument);
					break;
				}
				radarBox.SetListSelection(position);
				radarBox.PerformCompletion();
				break;
			case "wifi":
				ConnectivityManager.WifiConnected = argument == "on";
				break;
			case "screen":
				foreach (View view in activity.Views)
				{
					string name = typeof(Resource.Id).GetFields().First(field => (int)field.GetValue(null) == view.Id).Name;
					if (view is CheckBox checkBox)
					{
						Console.WriteLine(name + ": [" + (checkBox.Checked ? "x" : " ") + "] " + checkBox.Text);
					}
					else if (view is TextView textView)
					{
						Console.WriteLine(name + ": " + textView.Text);
					}
					else if (view is ImageView imageView && imageView.Bitmap != null)
					{
						string path = Path.Combine(Path.GetTempPath(), "weather-alarm-screen.png");
						using (FileStream stream = File.Create(path))
						{
							imageView.Bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
						}
						Console.WriteLine(name + ": " + path);
					}
				}
				break;
			default:
				Console.WriteLine("Commands: tap X Y, click ID, pick TEXT, wifi on|off, screen, quit");
				break;
		}
	}
}
