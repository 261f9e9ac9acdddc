/*
 * Runs the rain-radar screen against a background service: it starts and binds
 * WeatherAlarmService, then drives the UI through the binder it gets back. After binding, a worker
 * thread does a one-time setup on the UI thread, then loops, showing the service's rain frames one
 * by one with the chosen rectangle drawn on each. Touches on the image move that rectangle, and
 * the checkboxes and radar picker write their settings into the service and save them. The binder
 * field stays null until the connection callback sets it, so most handlers check it first.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace WeatherAlarm
{
    [Activity(Label = "Weather Alarm", MainLauncher = true, Icon = "@drawable/icon")]
    public class WeatherAlarmActivity : Activity
    {
		ImageView myRadarImageView;
		CheckBox WIFIOnly;
		CheckBox ModerateHeavyRainOnly;
		TextView myDateTime;
		Canvas myCanvas;
		Paint myPaint;
		Bitmap drawableBitmap;

		/// <summary>
		/// Pixel height of the views stacked above the radar image, set in InitiateAfterOnResume
		/// and added to touch Y values.
		/// </summary>
		int myYAxisOffset;
		AutoCompleteTextView autoCompleteTextView;

		bool isBound = false;
		bool isConfigurationChange;
		WeatherAlarmService.LoadWeatherServiceBinder binder;
		LoadWeatherServiceConnection loadWeatherServiceConnection;
		System.Threading.Thread myActivityThread;

		/// <summary>
		/// Cleared on the UI thread once InitiateAfterOnResume has run; the worker thread spins
		/// until then.
		/// </summary>
		bool firstTime = true;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Started as well as bound, so the service can keep running when the binding is
            // released in OnDestroy.
            StartService(new Intent(this, typeof(WeatherAlarmService)));

            // Set our view from the "Main" layout resource
            SetContentView(Resource.Layout.Main);

            WIFIOnly = FindViewById<CheckBox>(Resource.Id.WIFIOnly);
            ModerateHeavyRainOnly = FindViewById<CheckBox>(Resource.Id.ModerateHeavyRainOnly);
            myDateTime = FindViewById<TextView>(Resource.Id.DateTime);
            myRadarImageView = FindViewById<ImageView>(Resource.Id.myRadarImageView);

            myPaint = new Paint();
            myPaint.SetStyle(Paint.Style.Stroke);
            myPaint.StrokeWidth = 1f;
            myPaint.Color = Color.Black;        

			// Maps a tap from view pixels to bitmap pixels. With a 600x400 frame in a 300x400
			// view, the scales are 2 and 1 and the larger, 2, is used. A tap at X 150 with the
			// view's screen X at 0 gives bitmap X 300.
			myRadarImageView.Touch += (sender, e) =>
			{
				if (e.Event.Action == MotionEventActions.Down)
				{
					// The square is placed on a frame, so a tap before the first one does nothing.
					if (binder != null && binder.GetLoadWeatherService().rainImage[0] != null)
					{
						int[] location = new int[2];
						myRadarImageView.GetLocationOnScreen(location);
						float scaleFactor = 0;

						int viewHeight;
						int viewWidth;
						float imageWidthScale;
						float imageHeightScale;
						int x;
						int y;

						viewWidth = myRadarImageView.Width;
						imageWidthScale = (float)binder.GetLoadWeatherService().rainImage[0].Width / viewWidth;
						viewHeight = myRadarImageView.Height;
						imageHeightScale = (float)binder.GetLoadWeatherService().rainImage[0].Height / viewHeight;
						scaleFactor = Math.Max(imageWidthScale, imageHeightScale);

						x = (int)((e.Event.GetX() - location[0]) * scaleFactor);
						y = (int)((e.Event.GetY() + myYAxisOffset - location[1]) * scaleFactor);

						binder.GetLoadWeatherService().SetRectangle(x, y);
						SaveValues();
					}
				}
			};

            Android.Content.Context context = Android.App.Application.Context;

            GestureDetector _gestureDetector = new GestureDetector(context,
                new GestureListener());

            // A second Touch handler; both handlers get every event, and this one only passes it
            // to the gesture detector.
            myRadarImageView.Touch += (sender, e) =>
				{
					_gestureDetector.OnTouchEvent(e.Event);
				};

            // Copies the checkbox state into the service flag and saves it, so it is restored by
            // LoadSavedValues.
            WIFIOnly.Click += (sender, e) =>
            {
				// Before the service is bound the click is not saved; binding shows the saved value.
				if (binder != null)
				{
					if (WIFIOnly.Checked)
					{
						binder.GetLoadWeatherService().loadOverWIFIOnly = true;
					}
					else
					{
						binder.GetLoadWeatherService().loadOverWIFIOnly = false;
					}
					binder.GetLoadWeatherService().SaveValues();
				}
            };

			ModerateHeavyRainOnly.Click += (sender, e) =>
			{
				if (binder != null)
				{
					if (ModerateHeavyRainOnly.Checked)
					{
						binder.GetLoadWeatherService().moderateHeavyRainOnly = true;
					}
					else
					{
						binder.GetLoadWeatherService().moderateHeavyRainOnly = false;
					}
					binder.GetLoadWeatherService().SaveValues();
				}
			};
        }

        protected override void OnStart()
        {
            base.OnStart();
			// Bound once, at the first start; OnDestroy unbinds. Android binds only an explicit
			// intent, one that names the service's class.
			if (loadWeatherServiceConnection == null)
			{
				Intent serviceToStart = new Intent(this, typeof(WeatherAlarmService));
				loadWeatherServiceConnection = new LoadWeatherServiceConnection(this);
				BindService(serviceToStart, loadWeatherServiceConnection, Bind.AutoCreate);
			}
        }

		protected override void OnResume()
		{
			base.OnResume();

			// Only one animation thread is created per activity instance, even when OnResume runs
			// again. It ends once the activity is destroyed.
			if (myActivityThread == null)
			{
				// Each cycle walks the frames from index noRainImages - 1 down to 0, then pauses
				// 600 ms. Any exception ends the current cycle, and the next cycle starts after
				// the pause.
				myActivityThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
					{
						bool myUIThreadIsRunning;

						while (!IsDestroyed)
						{

							if (binder != null)
							{
								try
								{
									RunOnUiThread(() =>
									{
										if (firstTime)
										{
											InitiateAfterOnResume();
											firstTime = false;
										}
									});

									while (firstTime)
									{
										System.Threading.Thread.Sleep(10);
									}

									// The UI lambda captures the loop variable i, which is shared
									// across iterations. Waiting on myUIThreadIsRunning keeps i
									// unchanged until the frame is drawn.
									for (int i = WeatherAlarmService.noRainImages - 1; i >= 0; i--)
									{
										int sleepNeededAfterUIUpdate = 0;

										myUIThreadIsRunning = true;

										RunOnUiThread(() =>
										{
											Bitmap myBitmap = binder.GetLoadWeatherService().rainImage[i];
											if (myBitmap != null)
											{
												ShowRainImage(myBitmap, i);
												sleepNeededAfterUIUpdate = 300;
											}
											myUIThreadIsRunning = false;
										});

										while (myUIThreadIsRunning)
										{
											System.Threading.Thread.Sleep(10);
										}

										// Frames that are shown stay up for 300 ms; missing
										// frames, still null, are skipped with no delay.
										System.Threading.Thread.Sleep(sleepNeededAfterUIUpdate);
									}
								}
								catch
								{
								}
							}
							System.Threading.Thread.Sleep(600);
						}
					}
					));

				myActivityThread.Start();
			}

		}

		/// <summary>
		/// Runs once on the UI thread after the service is bound. Image loading is started on its
		/// own thread so it does not block the UI.
		/// </summary>
		private void InitiateAfterOnResume()
		{
			if (binder != null)
			{
				new System.Threading.Thread(new System.Threading.ThreadStart(() =>
				{
					binder.GetLoadWeatherService().LoadRainImages();
				})).Start();
			}

			ArrayAdapter radarAutoCompleteAdapter;

			radarAutoCompleteAdapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleDropDownItem1Line, binder.GetLoadWeatherService().radarAutoCompleteOptions);
			autoCompleteTextView = FindViewById<AutoCompleteTextView>(Resource.Id.myAutoCompleteTextView);
			autoCompleteTextView.Adapter = radarAutoCompleteAdapter;

			// If any changes were saved. Load changes.
			LoadSavedValues();

			// Total height of the action bar plus the picker, checkbox and time views with their
			// padding. The touch handler adds it to the tap's Y value.
			myYAxisOffset = ActionBar.Height 
				+ autoCompleteTextView.Height
				+ autoCompleteTextView.PaddingTop
				+ autoCompleteTextView.PaddingBottom
				+ WIFIOnly.Height
				+ WIFIOnly.PaddingTop
				+ WIFIOnly.PaddingBottom
				+ myDateTime.Height
				+ myDateTime.PaddingTop
				+ myDateTime.PaddingBottom;

			autoCompleteTextView.ItemClick += (sender, e) => {
				binder.GetLoadWeatherService().SetRadarName(autoCompleteTextView.Text);
				SaveValues();
			};

			// Tapping an empty picker refills it with the current radar's name and reloads images.
			// Tapping a filled picker clears it so a new name can be typed.
			autoCompleteTextView.Click += (sender, e) =>
			{
				if (autoCompleteTextView.Text == "")
				{
					try
					{
						// With a threshold of 100, setting the text does not open the suggestion
						// list. The threshold returns to 1 for typing.
						autoCompleteTextView.Threshold = 100;
						// radarURLIndex is used one-based here: an index of 1 selects the first
						// option.
						autoCompleteTextView.Text = binder.GetLoadWeatherService().radarAutoCompleteOptions[binder.GetLoadWeatherService().radarURLIndex - 1];
						new System.Threading.Thread(new System.Threading.ThreadStart(() =>
						{
							binder.GetLoadWeatherService().LoadRainImages();
						}
						)).Start();
						autoCompleteTextView.Threshold = 1;
					}
					catch
					{

					}
				}
				else
				{
					autoCompleteTextView.Text = "";
				}
			};

			// Shows the first frame at once, if loaded, instead of waiting for the animation loop
			// to reach it.
			int i = 0;
			Bitmap myBitmap = binder.GetLoadWeatherService().rainImage[i];
			if (myBitmap != null)
			{
				ShowRainImage(myBitmap, i);
			}
		}

		private void SaveValues()
		{
			if (binder != null)
			{
				binder.GetLoadWeatherService().SaveValues();
			}
		}

		/// <summary>
		/// Restores the settings in the service, starts a background image reload, then copies the
		/// saved values into the picker and checkboxes.
		/// </summary>
		private void LoadSavedValues()
		{
			if (binder != null)
			{
				binder.GetLoadWeatherService().LoadSavedValues();
				new System.Threading.Thread(new System.Threading.ThreadStart(() =>
					{
						binder.GetLoadWeatherService().LoadRainImages();
					}
				)).Start();

				if (autoCompleteTextView.Text == "")
				{
					autoCompleteTextView.Threshold = 100;
					autoCompleteTextView.Text = binder.GetLoadWeatherService().radarAutoCompleteOptions[binder.GetLoadWeatherService().radarURLIndex - 1];
					autoCompleteTextView.Threshold = 1;
				}

				WIFIOnly.Checked = binder.GetLoadWeatherService().loadOverWIFIOnly;
				ModerateHeavyRainOnly.Checked = binder.GetLoadWeatherService().moderateHeavyRainOnly;
			}
		}

		protected override void OnDestroy()
		{
			// Settings are saved before teardown on every destroy.
			SaveValues();
			base.OnDestroy();

			// Unbind the service when the activity is destroyed.
			// DO NOT unbind if we're destroyed due to a configuration change.
			if (!isConfigurationChange && isBound)
			{
				UnbindService(loadWeatherServiceConnection);
				isBound = false;
			}
		}

		/// <summary>
		/// Shared across instances; counts frames drawn since the last forced collection.
		/// </summary>
		static int imageManipulations = 0;

		/// <summary>
		/// Draws the service's rectangle as a 1-pixel black outline on a copy of the frame and
		/// labels it with its one-based number and time. For example, i = 2 gives "Image 3 at "
		/// followed by HH:mm:ss.
		/// </summary>
		public void ShowRainImage(Bitmap rainImage, int i)
		{
			int minX = binder.GetLoadWeatherService().rectangleX1;
			int minY = binder.GetLoadWeatherService().rectangleY1;
			int maxX = binder.GetLoadWeatherService().rectangleX2;
			int maxY = binder.GetLoadWeatherService().rectangleY2;

			Rect rect = new Rect(minX, minY, maxX, maxY);


			// Convert from Immutable to Mutable bitmap
			drawableBitmap = rainImage.Copy(Bitmap.Config.Argb8888, true);


			myCanvas = new Canvas(drawableBitmap);
			myRadarImageView.SetImageBitmap(drawableBitmap);
			myCanvas.DrawRect(rect, myPaint);
			myRadarImageView.RefreshDrawableState();

			DateTime dateTime = binder.GetLoadWeatherService().rainImageDateTime[i];
			myDateTime.Text = "Image " + (i + 1) + " at " + dateTime.ToString("HH:mm:ss");
			imageManipulations++;
			// Every tenth frame drawn triggers a collection, because each call allocates a new
			// full-size bitmap copy.
			if (imageManipulations >= 10)
			{
				// Force the Garbage Collector to run at the next opportunity to save RAM
				System.GC.Collect();
				imageManipulations = 0;
			}
		}

		class GestureListener : GestureDetector.SimpleOnGestureListener
		{
			/// <summary>
			/// Returning true from OnDown lets the detector keep receiving the rest of the gesture.
			/// A double tap is consumed without any action.
			/// </summary>
			public override bool OnDown(MotionEvent e)
			{
				return true;
			}

			public override bool OnDoubleTap(MotionEvent e)
			{
				return true;
			}
		}

		private class LoadWeatherServiceConnection : Java.Lang.Object, IServiceConnection
		{
			WeatherAlarmActivity activity;

			public LoadWeatherServiceConnection(WeatherAlarmActivity activity)
			{
				this.activity = activity;
			}

			/// <summary>
			/// The binder is stored only if it is the service's own binder type; otherwise the
			/// activity stays unbound.
			/// </summary>
			public void OnServiceConnected(ComponentName name, Android.OS.IBinder service)
			{
				WeatherAlarmService.LoadWeatherServiceBinder binder = service as WeatherAlarmService.LoadWeatherServiceBinder;
				if (binder != null)
				{
					this.activity.binder = binder;
					this.activity.isBound = true;
				}
			}

			public void OnServiceDisconnected(ComponentName name)
			{
				// Only the flag is cleared; the binder field keeps its last value.
				this.activity.isBound = false;
			}
		}

    }
}
