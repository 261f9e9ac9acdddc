// Stand-in for the Android API (Mono.Android): Android.App, with the one UI thread that runs the app's
// lifecycle calls, service callbacks and input in order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class ActivityAttribute : Attribute
	{
		public string Label;
		public bool MainLauncher;
		public string Icon;
	}

	public class ServiceAttribute : Attribute
	{
	}

	public class IntentFilterAttribute : Attribute
	{
		public string[] Actions;

		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}
	}

	// The main thread: its loop runs what is posted to it, one action after another.
	public static class ActivityThread
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly Thread thread = new Thread(() =>
		{
			foreach (Action action in queue.GetConsumingEnumerable())
			{
				action();
			}
		});
		static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
		internal static readonly List<IServiceConnection> connections = new List<IServiceConnection>();
		internal static int startId;

		static ActivityThread()
		{
			thread.Start();
		}

		public static bool IsMainThread { get { return Thread.CurrentThread == thread; } }

		public static void Post(Action action)
		{
			queue.Add(action);
		}

		// Runs the action on the main thread and waits for it.
		public static void Send(Action action)
		{
			var done = new ManualResetEventSlim();
			Post(() =>
			{
				action();
				done.Set();
			});
			done.Wait();
		}

		// One instance per service class, shared by StartService and BindService
		internal static Service GetService(Type type)
		{
			if (!services.ContainsKey(type))
			{
				services[type] = (Service)Activator.CreateInstance(type);
			}
			return services[type];
		}

		public static Activity Launch(Type type)
		{
			Activity activity = null;
			Send(() =>
			{
				activity = (Activity)Activator.CreateInstance(type);
				activity.OnCreate(null);
				activity.OnStart();
				activity.OnResume();
			});
			return activity;
		}

		/// <summary>
		/// Only OnDestroy runs here, whereas Android calls OnPause and OnStop before it when an
		/// activity finishes.
		/// </summary>
		public static void Destroy(Activity activity)
		{
			Send(() =>
			{
				activity.IsDestroyed = true;
				activity.OnDestroy();
			});
		}
	}

	public class ActionBar
	{
		/// <summary>
		/// Fixed at 56 pixels here; Android's ActionBar gives its measured height.
		/// </summary>
		public int Height = 56;
	}

	public class Application : Context
	{
		public static Context Context { get; } = new Application();
	}

	public class Activity : Context
	{
		// The screen: 480 x 800 pixels, with the ActionBar at its top
		const int screenWidth = 480, screenHeight = 800, rowHeight = 48;
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		public readonly List<View> Views = new List<View>();
		public ActionBar ActionBar = new ActionBar();
		public bool IsDestroyed { get; internal set; }

		protected internal virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected internal virtual void OnStart()
		{
		}

		protected internal virtual void OnResume()
		{
		}

		protected internal virtual void OnDestroy()
		{
		}

		public void RunOnUiThread(Action action)
		{
			if (ActivityThread.IsMainThread)
			{
				action();
			}
			else
			{
				ActivityThread.Post(action);
			}
		}

		// Inflates the app's layout file, named in its Resource.Layout, giving each view the id that
		// its Resource.Id holds. Rows go top-down at full width; views in a nested layout share their
		// row; a match_parent height fills the rest of the screen.
		public void SetContentView(int layoutResID)
		{
			string resource = GetType().Namespace + ".Resource+";
			Type ids = GetType().Assembly.GetType(resource + "Id");
			string name = GetType().Assembly.GetType(resource + "Layout").GetFields().First(field => (int)field.GetValue(null) == layoutResID).Name;
			int top = ActionBar.Height;

			foreach (XElement row in XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml")).Elements())
			{
				XElement[] elements = row.HasElements ? row.Elements().ToArray() : new[] { row };
				int height = (string)row.Attribute(android + "layout_height") == "match_parent" ? screenHeight - top : rowHeight;

				for (int i = 0; i < elements.Length; i++)
				{
					View view = (View)Activator.CreateInstance(typeof(View).Assembly.GetType("Android.Widget." + elements[i].Name.LocalName));
					string id = (string)elements[i].Attribute(android + "id");
					if (id != null)
					{
						view.Id = (int)ids.GetField(id.Replace("@+id/", "")).GetValue(null);
					}
					if (view is TextView textView)
					{
						textView.Text = (string)elements[i].Attribute(android + "text") ?? "";
					}
					view.left = i * screenWidth / elements.Length;
					view.top = top;
					view.Width = screenWidth / elements.Length;
					view.Height = height;
					Views.Add(view);
				}
				top += height;
			}
		}

		public T FindViewById<T>(int id) where T : View
		{
			return Views.Find(view => view.Id == id) as T;
		}
	}

	public enum StartCommandResult { Sticky = 1 }

	public enum StartCommandFlags { }

	public abstract class Service : Context
	{
		public abstract IBinder OnBind(Intent intent);

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			return StartCommandResult.Sticky;
		}

		public virtual void OnDestroy()
		{
		}
	}

	public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

	public class PendingIntent
	{
		/// <summary>
		/// The arguments are ignored and the object holds no intent, unlike Android's, which
		/// launches the given intent when the notification is tapped.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent();
		}
	}

	public class Notification
	{
		public string Title, Text;

		public class Builder
		{
			Notification notification = new Notification();

			public Builder(Context context)
			{
			}

			/// <summary>
			/// This setter and the others that return at once record nothing in this stub; only the
			/// title and the text reach the built notification, while Android's builder keeps every
			/// setting.
			/// </summary>
			public Builder SetAutoCancel(bool autoCancel)
			{
				return this;
			}

			public Builder SetContentIntent(PendingIntent intent)
			{
				return this;
			}

			public Builder SetSound(Android.Net.Uri sound)
			{
				return this;
			}

			public Builder SetContentTitle(string title)
			{
				notification.Title = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				notification.Text = text;
				return this;
			}

			public Builder SetSmallIcon(int icon)
			{
				return this;
			}

			public Builder SetLights(Color argb, int onMs, int offMs)
			{
				return this;
			}

			public Notification Build()
			{
				return notification;
			}
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		// Shown at once, as a line on standard output
		public void Notify(int id, Notification notification)
		{
			// The id is ignored: every call prints a new line, where Android replaces a
			// notification already posted with the same id.
			Console.WriteLine(notification.Title + ": " + notification.Text);
		}
	}
}
