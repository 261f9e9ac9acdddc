// Stand-in for the Android API (Mono.Android): Android.Views, Android.Widget and Android.Resource.
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Views
{
	public enum MotionEventActions { Down, Up }

	public class MotionEvent
	{
		public MotionEventActions Action;
		float x, y;

		// x and y are relative to the touched view.
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			return new MotionEvent { Action = action, x = x, y = y };
		}

		public float GetX()
		{
			return x;
		}

		public float GetY()
		{
			return y;
		}
	}

	public class View
	{
		public class TouchEventArgs : EventArgs
		{
			public MotionEvent Event;
		}

		public int Id;
		public int Width, Height, PaddingTop, PaddingBottom;
		internal int left, top;

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;

		public void GetLocationOnScreen(int[] location)
		{
			location[0] = left;
			location[1] = top;
		}

		public virtual bool PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
			// Always true here; Android returns true only when a click listener was set and
			// called.
			return true;
		}

		public bool DispatchTouchEvent(MotionEvent e)
		{
			Touch?.Invoke(this, new TouchEventArgs { Event = e });
			return true;
		}

		public void RefreshDrawableState()
		{
		}
	}

	public class GestureDetector
	{
		SimpleOnGestureListener listener;

		public GestureDetector(Context context, SimpleOnGestureListener listener)
		{
			this.listener = listener;
		}

		public bool OnTouchEvent(MotionEvent e)
		{
			// Only a Down reaches the listener, so OnDoubleTap never runs here, unlike Android,
			// which detects double taps from event timing.
			return e.Action == MotionEventActions.Down && listener.OnDown(e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object
		{
			public virtual bool OnDown(MotionEvent e)
			{
				return false;
			}

			public virtual bool OnDoubleTap(MotionEvent e)
			{
				return false;
			}
		}
	}
}

namespace Android.Widget
{
	public class TextView : View
	{
		public string Text = "";
	}

	public class CheckBox : TextView
	{
		public bool Checked;

		// A CheckBox toggles before its click listeners run.
		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}
	}

	public class ImageView : View
	{
		public Bitmap Bitmap;

		public void SetImageBitmap(Bitmap bm)
		{
			Bitmap = bm;
		}
	}

	public class ArrayAdapter
	{
		string[] objects;

		public ArrayAdapter(Context context, int textViewResourceId, string[] objects)
		{
			this.objects = objects;
		}

		public int Count { get { return objects.Length; } }

		public object GetItem(int position)
		{
			return objects[position];
		}
	}

	public class AutoCompleteTextView : TextView
	{
		public ArrayAdapter Adapter;
		public int Threshold;
		int listSelection;

		public event EventHandler ItemClick;

		public void SetListSelection(int position)
		{
			listSelection = position;
		}

		// The selected suggestion becomes the text, then ItemClick is raised.
		public void PerformCompletion()
		{
			Text = Adapter.GetItem(listSelection).ToString();
			ItemClick?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace Android
{
	public static class Resource
	{
		public static class Layout
		{
			public const int SimpleDropDownItem1Line = 17367050;
		}
	}
}
