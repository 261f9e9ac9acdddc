// Stand-in for the Android API (Mono.Android): Java.Lang, Android.Runtime, Android.OS, Android.Content,
// Android.Net, Android.Media and Android.Text, as far as the app uses them.
using System;
using Android.App;
using Android.Net;
using Android.OS;

namespace Java.Lang
{
	public class Object
	{
	}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		public static void UpdateIdValues()
		{
		}
	}
}

namespace Android.OS
{
	public class Bundle
	{
	}

	public interface IBinder
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}
}

namespace Android.Content
{
	public enum Bind { AutoCreate = 1 }

	public enum ActivityFlags { ClearTop = 0x4000000, SingleTop = 0x20000000 }

	public class ComponentName
	{
	}

	public interface IServiceConnection
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public class Intent
	{
		public string Action;
		public Type Component;

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			return this;
		}
	}

	public class Context
	{
		public const string ConnectivityService = "connectivity";
		public const string NotificationService = "notification";

		public Java.Lang.Object GetSystemService(string name)
		{
			if (name == ConnectivityService)
			{
				return new ConnectivityManager();
			}
			return new NotificationManager();
		}

		// As on Android, the service is created once and its start command runs later on the UI thread.
		public void StartService(Intent service)
		{
			ActivityThread.Post(() => ActivityThread.GetService(service.Component).OnStartCommand(service, 0, ++ActivityThread.startId));
		}

		// As on Android 5 and later, only an explicit intent, naming the service's class, binds; the
		// connection hears of it on the UI thread.
		public bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			if (service.Component == null)
			{
				throw new ArgumentException("Service Intent must be explicit: " + service.Action);
			}
			ActivityThread.connections.Add(conn);
			ActivityThread.Post(() =>
			{
				if (ActivityThread.connections.Contains(conn))
				{
					conn.OnServiceConnected(new ComponentName(), ActivityThread.GetService(service.Component).OnBind(service));
				}
			});
			return true;
		}

		public void UnbindService(IServiceConnection conn)
		{
			ActivityThread.connections.Remove(conn);
		}
	}
}

namespace Android.Net
{
	public class Uri
	{
	}

	public enum ConnectivityType { Wifi = 1 }

	public class NetworkInfo
	{
		public bool IsConnected;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		// The device's Wi-Fi, which the launcher switches
		public static bool WifiConnected = true;

		public NetworkInfo GetNetworkInfo(ConnectivityType networkType)
		{
			return new NetworkInfo { IsConnected = WifiConnected };
		}
	}
}

namespace Android.Media
{
	public enum RingtoneType { Notification = 2 }

	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type)
		{
			return new Android.Net.Uri();
		}
	}
}

namespace Android.Text
{
	// The app names this namespace only.
	public static class TextUtils
	{
	}
}
