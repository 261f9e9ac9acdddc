/*
 * Runs as a background Android service whose worker thread downloads the selected radar image
 * every reloadWeatherInMS. It keeps the last noRainImages distinct images newest-first in
 * rainImage, with their fetch times, and raises a notification when the newest two differ in
 * enough pixels inside a user-chosen square. A bound client gets the service object through the
 * binder and calls its public methods directly to move the square, change radar or read images.
 * Settings, the square and the image history are written through SaveAndLoad after each stored
 * download and restored on every start command. LoadRainImages and SetRadarName are synchronized
 * on the instance, so the worker thread and callers take turns changing the shared arrays.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Net;
using Android.Graphics;
using System.Threading;
using System.Net.NetworkInformation;
using Android.Net;
using Android.Media;
using System.Runtime.CompilerServices;

namespace WeatherAlarm
{
	[Service]
	[IntentFilter(new[]{ "com.obnoria.WeatherAlarmService" })]
	public class WeatherAlarmService : Service
	{
		// This class loads images from the radar
		// - Loads the latest radar image in background (automatically every 6 mins)
		// - Compares the latest image versus earlier images in contoured areas specific to RainCheck (WeatherAlarmActivity class)
		
		// It includes functions that get called in the WeatherAlarmActivity class in order to provide info/load/save/search
		
		private const int squareLength = 75;
		// Bounds of the watched square in image pixels. X1 and Y1 are inclusive and X2 and Y2
		// exclusive, as GetPixelDifference loops with <, so the defaults cover a 75-pixel square
		// at the top-left corner.
		public int rectangleX1, rectangleY1;
		public int rectangleX2 = squareLength;
		public int rectangleY2 = squareLength;
		
		// History length. The arrays below are sized from it when the service object is created,
		// so changing it afterwards does not resize them.
		public static int noRainImages = 10;
		// Slot 0 holds the newest image. LoadRainImages shifts older ones toward the end and drops
		// the last, and rainImageDateTime stays index-aligned with this array.
		public Bitmap[] rainImage = new Bitmap[noRainImages];
		public DateTime[] rainImageDateTime = new DateTime[noRainImages];
		
		// Handed to bound clients so they can call the service object directly instead of
		// exchanging messages.
		public class LoadWeatherServiceBinder : Binder
		{
			WeatherAlarmService service;
			
			public LoadWeatherServiceBinder(WeatherAlarmService service)
			{
				this.service = service;
			}
			
			public WeatherAlarmService GetLoadWeatherService()
			{
				return service;
			}
		}
		
		private LoadWeatherServiceBinder binder;
		
		public override IBinder OnBind(Intent intent)
		{
			// A new binder wrapping this instance is made per bind call; every one of them returns
			// the same service.
			binder = new LoadWeatherServiceBinder(this);
			return binder;
		}
		
		public int reloadWeatherInMS = 360000;//6 mins
		
		// Pairs of a display name followed by its image URL. Names sit at even indices and each
		// URL at the odd index after its name, which SetRadarName and radarURLIndex rely on.
		public string[] radarAutoCompleteOptions  = {
			"ACT - 64 km Canberra Radar", "http://www.bom.gov.au/radar/IDR404.gif",
			"ACT - 128 km Canberra Radar", "http://www.bom.gov.au/radar/IDR403.gif",
			"ACT - 256 km Canberra Radar", "http://www.bom.gov.au/radar/IDR402.gif",
			"ACT - 512 km Canberra Radar", "http://www.bom.gov.au/radar/IDR401.gif",
			"NSW - 128 km Grafton Radar", "http://www.bom.gov.au/radar/IDR283.gif",
			"NSW - 256 km Grafton Radar", "http://www.bom.gov.au/radar/IDR282.gif",
			"NSW - 512 km Grafton Radar", "http://www.bom.gov.au/radar/IDR281.gif",
			"NSW - 128 km Moree Radar", "http://www.bom.gov.au/radar/IDR533.gif",
			"NSW - 256 km Moree Radar", "http://www.bom.gov.au/radar/IDR532.gif",
			"NSW - 512 km Moree Radar", "http://www.bom.gov.au/radar/IDR531.gif",
			"NSW - 64 km Namoi Radar", "http://www.bom.gov.au/radar/IDR694.gif",
			"NSW - 128 km Namoi Radar", "http://www.bom.gov.au/radar/IDR693.gif",
			"NSW - 256 km Namoi Radar", "http://www.bom.gov.au/radar/IDR692.gif",
			"NSW - 512 km Namoi Radar", "http://www.bom.gov.au/radar/IDR691.gif",
			"NSW - 64 km Newcastle Radar", "http://www.bom.gov.au/radar/IDR044.gif",
			"NSW - 128 km Newcastle Radar", "http://www.bom.gov.au/radar/IDR043.gif",
			"NSW - 256 km Newcastle Radar", "http://www.bom.gov.au/radar/IDR042.gif",
			"NSW - 512 km Newcastle Radar", "http://www.bom.gov.au/radar/IDR041.gif",
			"NSW - 64 km Sydney Radar", "http://www.bom.gov.au/radar/IDR714.gif",
			"NSW - 128 km Sydney Radar", "http://www.bom.gov.au/radar/IDR713.gif",
			"NSW - 256 km Sydney Radar", "http://www.bom.gov.au/radar/IDR712.gif",
			"NSW - 512 km Sydney Radar", "http://www.bom.gov.au/radar/IDR711.gif",
			"NSW - 128 km Wagga Wagga Radar", "http://www.bom.gov.au/radar/IDR553.gif",
			"NSW - 256 km Wagga Wagga Radar", "http://www.bom.gov.au/radar/IDR552.gif",
			"NSW - 512 km Wagga Wagga Radar", "http://www.bom.gov.au/radar/IDR551.gif",
			"NSW - 64 km Wollongong Radar", "http://www.bom.gov.au/radar/IDR034.gif",
			"NSW - 128 km Wollongong Radar", "http://www.bom.gov.au/radar/IDR033.gif",
			"NSW - 256 km Wollongong Radar", "http://www.bom.gov.au/radar/IDR032.gif",
			"NSW - 512 km Wollongong Radar", "http://www.bom.gov.au/radar/IDR031.gif",
			"NT - 128 km Alice Springs Radar", "http://www.bom.gov.au/radar/IDR253.gif",
			"NT - 256 km Alice Springs Radar", "http://www.bom.gov.au/radar/IDR252.gif",
			"NT - 512 km Alice Springs Radar", "http://www.bom.gov.au/radar/IDR251.gif",
			"NT - 64 km Darwin Radar", "http://www.bom.gov.au/radar/IDR634.gif",
			"NT - 128 km Darwin Radar", "http://www.bom.gov.au/radar/IDR633.gif",
			"NT - 256 km Darwin Radar", "http://www.bom.gov.au/radar/IDR632.gif",
			"NT - 512 km Darwin Radar", "http://www.bom.gov.au/radar/IDR631.gif",
			"NT - 128 km Gove Radar", "http://www.bom.gov.au/radar/IDR093.gif",
			"NT - 256 km Gove Radar", "http://www.bom.gov.au/radar/IDR092.gif",
			"NT - 512 km Gove Radar", "http://www.bom.gov.au/radar/IDR091.gif",
			"NT - 128 km Katherine Radar", "http://www.bom.gov.au/radar/IDR423.gif",
			"NT - 256 km Katherine Radar", "http://www.bom.gov.au/radar/IDR422.gif",
			"NT - 512 km Katherine Radar", "http://www.bom.gov.au/radar/IDR421.gif",
			"NT - 64 km Warruwi Radar", "http://www.bom.gov.au/radar/IDR774.gif",
			"NT - 128 km Warruwi Radar", "http://www.bom.gov.au/radar/IDR773.gif",
			"NT - 256 km Warruwi Radar", "http://www.bom.gov.au/radar/IDR772.gif",
			"NT - 512 km Warruwi Radar", "http://www.bom.gov.au/radar/IDR771.gif",
			"QLD - 128 km Bowen Radar", "http://www.bom.gov.au/radar/IDR243.gif",
			"QLD - 256 km Bowen Radar", "http://www.bom.gov.au/radar/IDR242.gif",
			"QLD - 512 km Bowen Radar", "http://www.bom.gov.au/radar/IDR241.gif",
			"QLD - 64 km Brisbane / Mt Stapylton Radar", "http://www.bom.gov.au/radar/IDR664.gif",
			"QLD - 128 km Brisbane / Mt Stapylton Radar", "http://www.bom.gov.au/radar/IDR663.gif",
			"QLD - 256 km Brisbane / Mt Stapylton Radar", "http://www.bom.gov.au/radar/IDR662.gif",
			"QLD - 512 km Brisbane / Mt Stapylton Radar", "http://www.bom.gov.au/radar/IDR661.gif",
			"QLD - 128 km Brisbane / Marburg Radar", "http://www.bom.gov.au/radar/IDR503.gif",
			"QLD - 256 km Brisbane / Marburg Radar", "http://www.bom.gov.au/radar/IDR502.gif",
			"QLD - 512 km Brisbane / Marburg Radar", "http://www.bom.gov.au/radar/IDR501.gif",
			"QLD - 64 km Cairns Radar", "http://www.bom.gov.au/radar/IDR194.gif",
			"QLD - 128 km Cairns Radar", "http://www.bom.gov.au/radar/IDR193.gif",
			"QLD - 256 km Cairns Radar", "http://www.bom.gov.au/radar/IDR192.gif",
			"QLD - 512 km Cairns Radar", "http://www.bom.gov.au/radar/IDR191.gif",
			"QLD - 64 km Emerald Radar", "http://www.bom.gov.au/radar/IDR724.gif",
			"QLD - 128 km Emerald Radar", "http://www.bom.gov.au/radar/IDR723.gif",
			"QLD - 256 km Emerald Radar", "http://www.bom.gov.au/radar/IDR722.gif",
			"QLD - 512 km Emerald Radar", "http://www.bom.gov.au/radar/IDR721.gif",
			"QLD - 128 km Gladstone Radar", "http://www.bom.gov.au/radar/IDR233.gif",
			"QLD - 256 km Gladstone Radar", "http://www.bom.gov.au/radar/IDR232.gif",
			"QLD - 512 km Gladstone Radar", "http://www.bom.gov.au/radar/IDR231.gif",
			"QLD - 128 km Gulf of Carpentaria Radar", "http://www.bom.gov.au/radar/IDR363.gif",
			"QLD - 256 km Gulf of Carpentaria Radar", "http://www.bom.gov.au/radar/IDR362.gif",
			"QLD - 512 km Gulf of Carpentaria Radar", "http://www.bom.gov.au/radar/IDR361.gif",
			"QLD - 128 km Gympie Radar", "http://www.bom.gov.au/radar/IDR083.gif",
			"QLD - 256 km Gympie Radar", "http://www.bom.gov.au/radar/IDR082.gif",
			"QLD - 512 km Gympie Radar", "http://www.bom.gov.au/radar/IDR081.gif",
			"QLD - 128 km Longreach Radar", "http://www.bom.gov.au/radar/IDR563.gif",
			"QLD - 256 km Longreach Radar", "http://www.bom.gov.au/radar/IDR562.gif",
			"QLD - 512 km Longreach Radar", "http://www.bom.gov.au/radar/IDR561.gif",
			"QLD - 128 km Mackay Radar", "http://www.bom.gov.au/radar/IDR223.gif",
			"QLD - 256 km Mackay Radar", "http://www.bom.gov.au/radar/IDR222.gif",
			"QLD - 512 km Mackay Radar", "http://www.bom.gov.au/radar/IDR221.gif",
			"QLD - 64 km Mount Isa Radar", "http://www.bom.gov.au/radar/IDR754.gif",
			"QLD - 128 km Mount Isa Radar", "http://www.bom.gov.au/radar/IDR753.gif",
			"QLD - 256 km Mount Isa Radar", "http://www.bom.gov.au/radar/IDR752.gif",
			"QLD - 512 km Mount Isa Radar", "http://www.bom.gov.au/radar/IDR751.gif",
			"QLD - 64 km Townsville Radar", "http://www.bom.gov.au/radar/IDR734.gif",
			"QLD - 128 km Townsville Radar", "http://www.bom.gov.au/radar/IDR733.gif",
			"QLD - 256 km Townsville Radar", "http://www.bom.gov.au/radar/IDR732.gif",
			"QLD - 512 km Townsville Radar", "http://www.bom.gov.au/radar/IDR731.gif",
			"QLD - 128 km Warrego Radar", "http://www.bom.gov.au/radar/IDR673.gif",
			"QLD - 256 km Warrego Radar", "http://www.bom.gov.au/radar/IDR672.gif",
			"QLD - 512 km Warrego Radar", "http://www.bom.gov.au/radar/IDR671.gif",
			"QLD - 64 km Weipa Radar", "http://www.bom.gov.au/radar/IDR784.gif",
			"QLD - 128 km Weipa Radar", "http://www.bom.gov.au/radar/IDR783.gif",
			"QLD - 256 km Weipa Radar", "http://www.bom.gov.au/radar/IDR782.gif",
			"QLD - 512 km Weipa Radar", "http://www.bom.gov.au/radar/IDR781.gif",
			"QLD - 128 km Willis Island Radar", "http://www.bom.gov.au/radar/IDR413.gif",
			"QLD - 256 km Willis Island Radar", "http://www.bom.gov.au/radar/IDR412.gif",
			"QLD - 512 km Willis Island Radar", "http://www.bom.gov.au/radar/IDR411.gif",
			"SA - 64 km Adelaide (Buckland Park) Radar", "http://www.bom.gov.au/radar/IDR644.gif",
			"SA - 128 km Adelaide (Buckland Park) Radar", "http://www.bom.gov.au/radar/IDR643.gif",
			"SA - 256 km Adelaide (Buckland Park) Radar", "http://www.bom.gov.au/radar/IDR642.gif",
			"SA - 512 km Adelaide (Buckland Park) Radar", "http://www.bom.gov.au/radar/IDR641.gif",
			"SA - 128 km Adelaide (Sellicks Hill) Radar", "http://www.bom.gov.au/radar/IDR463.gif",
			"SA - 256 km Adelaide (Sellicks Hill) Radar", "http://www.bom.gov.au/radar/IDR462.gif",
			"SA - 512 km Adelaide (Sellicks Hill) Radar", "http://www.bom.gov.au/radar/IDR461.gif",
			"SA - 128 km Ceduna Radar", "http://www.bom.gov.au/radar/IDR333.gif",
			"SA - 256 km Ceduna Radar", "http://www.bom.gov.au/radar/IDR332.gif",
			"SA - 512 km Ceduna Radar", "http://www.bom.gov.au/radar/IDR331.gif",
			"SA - 128 km Mt Gambier Radar", "http://www.bom.gov.au/radar/IDR143.gif",
			"SA - 256 km Mt Gambier Radar", "http://www.bom.gov.au/radar/IDR142.gif",
			"SA - 512 km Mt Gambier Radar", "http://www.bom.gov.au/radar/IDR141.gif",
			"SA - 128 km Woomera Radar", "http://www.bom.gov.au/radar/IDR273.gif",
			"SA - 256 km Woomera Radar", "http://www.bom.gov.au/radar/IDR272.gif",
			"SA - 512 km Woomera Radar", "http://www.bom.gov.au/radar/IDR271.gif",
			"TAS - 64 km Hobart Radar", "http://www.bom.gov.au/radar/IDR764.gif",
			"TAS - 128 km Hobart Radar", "http://www.bom.gov.au/radar/IDR763.gif",
			"TAS - 256 km Hobart Radar", "http://www.bom.gov.au/radar/IDR762.gif",
			"TAS - 512 km Hobart Radar", "http://www.bom.gov.au/radar/IDR761.gif",
			"TAS - 64 km NW Tasmania Radar", "http://www.bom.gov.au/radar/IDR524.gif",
			"TAS - 128 km NW Tasmania Radar", "http://www.bom.gov.au/radar/IDR523.gif",
			"TAS - 256 km NW Tasmania Radar", "http://www.bom.gov.au/radar/IDR522.gif",
			"TAS - 512 km NW Tasmania Radar", "http://www.bom.gov.au/radar/IDR521.gif",
			"VIC - 128 km Bairnsdale Radar", "http://www.bom.gov.au/radar/IDR683.gif",
			"VIC - 256 km Bairnsdale Radar", "http://www.bom.gov.au/radar/IDR682.gif",
			"VIC - 512 km Bairnsdale Radar", "http://www.bom.gov.au/radar/IDR681.gif",
			"VIC - 64 km Melbourne Radar", "http://www.bom.gov.au/radar/IDR024.gif",
			"VIC - 128 km Melbourne Radar", "http://www.bom.gov.au/radar/IDR023.gif",
			"VIC - 256 km Melbourne Radar", "http://www.bom.gov.au/radar/IDR022.gif",
			"VIC - 512 km Melbourne Radar", "http://www.bom.gov.au/radar/IDR021.gif",
			"VIC - 128 km Mildura Radar", "http://www.bom.gov.au/radar/IDR303.gif",
			"VIC - 256 km Mildura Radar", "http://www.bom.gov.au/radar/IDR302.gif",
			"VIC - 512 km Mildura Radar", "http://www.bom.gov.au/radar/IDR301.gif",
			"VIC - 64 km Yarrawonga Radar", "http://www.bom.gov.au/radar/IDR494.gif",
			"VIC - 128 km Yarrawonga Radar", "http://www.bom.gov.au/radar/IDR493.gif",
			"VIC - 256 km Yarrawonga Radar", "http://www.bom.gov.au/radar/IDR492.gif",
			"VIC - 512 km Yarrawonga Radar", "http://www.bom.gov.au/radar/IDR491.gif",
			"WA - 128 km Albany Radar", "http://www.bom.gov.au/radar/IDR313.gif",
			"WA - 256 km Albany Radar", "http://www.bom.gov.au/radar/IDR312.gif",
			"WA - 512 km Albany Radar", "http://www.bom.gov.au/radar/IDR311.gif",
			"WA - 128 km Broome Radar", "http://www.bom.gov.au/radar/IDR173.gif",
			"WA - 256 km Broome Radar", "http://www.bom.gov.au/radar/IDR172.gif",
			"WA - 512 km Broome Radar", "http://www.bom.gov.au/radar/IDR171.gif",
			"WA - 128 km Carnarvon Radar", "http://www.bom.gov.au/radar/IDR053.gif",
			"WA - 256 km Carnarvon Radar", "http://www.bom.gov.au/radar/IDR052.gif",
			"WA - 512 km Carnarvon Radar", "http://www.bom.gov.au/radar/IDR051.gif",
			"WA - 128 km Dampier Radar", "http://www.bom.gov.au/radar/IDR153.gif",
			"WA - 256 km Dampier Radar", "http://www.bom.gov.au/radar/IDR152.gif",
			"WA - 512 km Dampier Radar", "http://www.bom.gov.au/radar/IDR151.gif",
			"WA - 128 km Esperance Radar", "http://www.bom.gov.au/radar/IDR323.gif",
			"WA - 256 km Esperance Radar", "http://www.bom.gov.au/radar/IDR322.gif",
			"WA - 512 km Esperance Radar", "http://www.bom.gov.au/radar/IDR321.gif",
			"WA - 128 km Geraldton Radar", "http://www.bom.gov.au/radar/IDR063.gif",
			"WA - 256 km Geraldton Radar", "http://www.bom.gov.au/radar/IDR062.gif",
			"WA - 512 km Geraldton Radar", "http://www.bom.gov.au/radar/IDR061.gif",
			"WA - 128 km Giles Radar", "http://www.bom.gov.au/radar/IDR443.gif",
			"WA - 256 km Giles Radar", "http://www.bom.gov.au/radar/IDR442.gif",
			"WA - 512 km Giles Radar", "http://www.bom.gov.au/radar/IDR441.gif",
			"WA - 128 km Halls Creek Radar", "http://www.bom.gov.au/radar/IDR393.gif",
			"WA - 256 km Halls Creek Radar", "http://www.bom.gov.au/radar/IDR392.gif",
			"WA - 512 km Halls Creek Radar", "http://www.bom.gov.au/radar/IDR391.gif",
			"WA - 64 km Kalgoorlie Radar", "http://www.bom.gov.au/radar/IDR484.gif",
			"WA - 128 km Kalgoorlie Radar", "http://www.bom.gov.au/radar/IDR483.gif",
			"WA - 256 km Kalgoorlie Radar", "http://www.bom.gov.au/radar/IDR482.gif",
			"WA - 512 km Kalgoorlie Radar", "http://www.bom.gov.au/radar/IDR481.gif",
			"WA - 128 km Learmonth Radar", "http://www.bom.gov.au/radar/IDR293.gif",
			"WA - 256 km Learmonth Radar", "http://www.bom.gov.au/radar/IDR292.gif",
			"WA - 512 km Learmonth Radar", "http://www.bom.gov.au/radar/IDR291.gif",
			"WA - 64 km Perth Radar", "http://www.bom.gov.au/radar/IDR704.gif",
			"WA - 128 km Perth Radar", "http://www.bom.gov.au/radar/IDR703.gif",
			"WA - 256 km Perth Radar", "http://www.bom.gov.au/radar/IDR702.gif",
			"WA - 512 km Perth Radar", "http://www.bom.gov.au/radar/IDR701.gif",
			"WA - 128 km Pt Hedland Radar", "http://www.bom.gov.au/radar/IDR163.gif",
			"WA - 256 km Pt Hedland Radar", "http://www.bom.gov.au/radar/IDR162.gif",
			"WA - 512 km Pt Hedland Radar", "http://www.bom.gov.au/radar/IDR161.gif",
			"WA - 128 km Wyndham Radar", "http://www.bom.gov.au/radar/IDR073.gif",
			"WA - 256 km Wyndham Radar", "http://www.bom.gov.au/radar/IDR072.gif",
			"WA - 512 km Wyndham Radar", "http://www.bom.gov.au/radar/IDR071.gif",
			"128 km Norfolk Island Radar", "http://www.bom.gov.au/radar/IDR623.gif",
			"256 km Norfolk Island Radar", "http://www.bom.gov.au/radar/IDR622.gif",
			"512 km Norfolk Island Radar", "http://www.bom.gov.au/radar/IDR621.gif"
		};

		// Expected to point at a URL, an odd index in radarAutoCompleteOptions; 1 selects the URL
		// of the first pair.
		public int radarURLIndex = 1;

		//save settings
		public bool loadOverWIFIOnly = true;
		// When true, GetPixelDifference counts a changed pixel only if either image shows one of
		// its listed colours there.
		public bool moderateHeavyRainOnly = true;
		
		private Thread myServiceThread;
		// Set by OnDestroy and read by the worker loop once per cycle.
		private bool isDestroyed;
		
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
            // Restores saved settings and history each time the service is started, before the
            // worker thread reads them.
            LoadSavedValues();

            // Start commands can arrive repeatedly; this check keeps one worker thread per service
            // instance.
            if (myServiceThread == null)
            {
                myServiceThread = new Thread(delegate ()
                {
                    // The loop ends after OnDestroy. Loading comes before sleeping, so the first
                    // download happens at once.
                    while (!isDestroyed)
                    {
                        // Runs under the instance lock, so a cycle waits while a client call such
                        // as SetRadarName is downloading.
                        LoadRainImages();
                        // The flag is only read at the top of the loop, so after OnDestroy the
                        // thread can sleep up to one full interval before leaving.
                        Thread.Sleep(reloadWeatherInMS);
                    }
                });
                myServiceThread.Start();
            }

            // Sticky asks Android to recreate the service after it is killed, which calls
            // OnStartCommand again and starts a new loop.
            return StartCommandResult.Sticky;
		}

		public override void OnDestroy()
		{
            isDestroyed = true;
            base.OnDestroy ();
		}
		
		// Writes each setting to its own file named after the field, then each image slot and its
		// timestamp as rainImage{i} and rainImageDateTime{i}. A null slot deletes its image file
		// through SaveBitmap.
		public void SaveValues()
		{
			SaveAndLoad.SaveText("rectangleX1", rectangleX1.ToString());
			SaveAndLoad.SaveText("rectangleX2", rectangleX2.ToString());
			SaveAndLoad.SaveText("rectangleY1", rectangleY1.ToString());
			SaveAndLoad.SaveText("rectangleY2", rectangleY2.ToString());
			SaveAndLoad.SaveText("radarURLIndex", radarURLIndex.ToString());
			SaveAndLoad.SaveText("loadOverWIFIOnly", loadOverWIFIOnly.ToString());
			SaveAndLoad.SaveText("moderateHeavyRainOnly", moderateHeavyRainOnly.ToString());
			
			for(int i = 0; i < noRainImages; i++)
			{
				SaveAndLoad.SaveBitmap("rainImage" + i, rainImage[i]);
				SaveAndLoad.SaveText("rainImageDateTime" + i, rainImageDateTime[i].ToString());
			}
		}
		
		// Reads in the same order SaveValues writes. All parsing shares one try, so the first
		// missing or unparsable file stops the load and leaves that field and every later one at
		// its current value. On a first run the rectangleX1 file is absent, LoadText returns an
		// empty string, int.Parse throws and all defaults stay.
		public void LoadSavedValues()
		{
			try {
				
				rectangleX1 = int.Parse(SaveAndLoad.LoadText("rectangleX1"));
				rectangleX2 = int.Parse(SaveAndLoad.LoadText("rectangleX2"));
				rectangleY1 = int.Parse(SaveAndLoad.LoadText("rectangleY1"));
				rectangleY2 = int.Parse(SaveAndLoad.LoadText("rectangleY2"));
				radarURLIndex = int.Parse(SaveAndLoad.LoadText("radarURLIndex"));
				loadOverWIFIOnly = bool.Parse(SaveAndLoad.LoadText("loadOverWIFIOnly"));
				moderateHeavyRainOnly = bool.Parse(SaveAndLoad.LoadText("moderateHeavyRainOnly"));

				for(int i = 0; i < noRainImages; i++){
					rainImage[i] = SaveAndLoad.LoadBitmap("rainImage" + i);
					rainImageDateTime[i] = DateTime.Parse(SaveAndLoad.LoadText("rainImageDateTime" + i));
				}
				
			}
			catch{
			}
		}
		
		// Centres the 75-pixel square on the given point and keeps it inside rainImage[0]; points
		// right of or below the image are ignored. With a 512-wide image, X = 10 gives X1 = max(0,
		// 10 − 37) = 0 and X2 = 75, while X = 500 gives X1 = 463 and X2 = 538, which is clamped to
		// X2 = 512 and X1 = 437.
		public void SetRectangle(int X, int Y)
		{
			if(X > rainImage[0].Width || Y > rainImage[0].Height) {
				return;
			}
			
			rectangleX1 = Math.Max(0, X - (squareLength / 2));
			rectangleY1 = Math.Max(0, Y - (squareLength / 2));
			rectangleX2 = rectangleX1 + squareLength;
			
			if(rectangleX2 > rainImage[0].Width){
				rectangleX2 = rainImage[0].Width;
				// Moving X1 back by the full length keeps the square at 75 pixels when it is
				// pushed against the right edge; the same is done for Y below.
				rectangleX1 = rectangleX2 - squareLength;
			}
			
			rectangleY2 = rectangleY1 + squareLength;
			
			if(rectangleY2 > rainImage[0].Height){
				rectangleY2 = rainImage[0].Height;
				rectangleY1 = rectangleY2 - squareLength;
			}
		}
		
		// One call at a time: the worker thread, the screen's threads and SetRadarName all shift
		// the same arrays.
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void LoadRainImages()
		{
			//Check wifi option:
			if(loadOverWIFIOnly){
				// With the Wi-Fi-only setting, the whole cycle is skipped unless the Wi-Fi network
				// reports connected, and nothing is saved.
				ConnectivityManager connectivityManager = (ConnectivityManager) this.GetSystemService(ConnectivityService);
				NetworkInfo wifi = connectivityManager.GetNetworkInfo(ConnectivityType.Wifi);
		
		        bool isConnected = wifi.IsConnected;
		        
		        if(!isConnected)
				{
					return;
				}
			}

            try
            {
                // Taken before the download, so the stored time marks when the request began.
                DateTime now = System.DateTime.Now;

                // radarURLIndex selects the URL half of a name/URL pair.
                Bitmap tempBitmap = LoadLatestImageFromBOM(radarAutoCompleteOptions[radarURLIndex]);

                // Null means the download failed, returned no bytes or could not be decoded. The
                // history stays unchanged and nothing is saved.
                if (tempBitmap == null)
                {
                    return;
                }

                // An image identical pixel for pixel to the newest stored one is not added, so
                // repeated downloads of an unchanged frame do not push older history out.
                if (!ImagesAreDifferent(tempBitmap, rainImage[0]))
				{
					return;
				}

                // Walks from the end so each slot is copied before it is overwritten; the oldest
                // image falls off the array.
                for (int i = noRainImages - 1; i > 0; i--)
                {
					rainImage[i] = rainImage[i-1];
					rainImageDateTime[i] = rainImageDateTime[i-1];
				}
				
				rainImage[0] = tempBitmap;
				rainImageDateTime[0] = now;

				//show notification if rectangle detects rain
				if(rainImage[0] != null && rainImage[1] != null && GetPixelDifference(rainImage[0], rainImage[1], rectangleX1, rectangleY1, rectangleX2, rectangleY2, moderateHeavyRainOnly) > 56)
				{
					// Fires when more than 56 pixels of the square changed between the two newest
					// images, counted under the current moderateHeavyRainOnly setting.
					ShowMessage("Rain detected: " + rainImageDateTime[0].ToString("HH:mm:ss"));
				}
			}
			catch(Exception)
			{
			}
			
			// Reached after an image is stored or an exception is caught. The early returns above
			// skip it, so an unchanged history is not rewritten.
			SaveValues();
		}
		
		// Used to drop repeated downloads. A null against a non-null counts as different, the same
		// reference (including two nulls) as equal, and different sizes as different. Otherwise
		// pixels are compared row by row until the first mismatch.
		public bool ImagesAreDifferent(Bitmap firstImage, Bitmap secondImage)
		{
			if((firstImage == null && secondImage != null) || (firstImage != null && secondImage == null))
			{
				return true;
			}
			
			if(firstImage == secondImage)
			{	
				return false;
			}
			
			if(firstImage.Width != secondImage.Width || firstImage.Height != secondImage.Height)
			{
				return true;
			}
			
			for(int Y = 0; Y < firstImage.Height; Y++)
			{
				for(int X = 0; X < firstImage.Width; X++)
				{
					int firstPixel = firstImage.GetPixel(X, Y);
					int secondPixel = secondImage.GetPixel(X, Y);
					
					if(firstPixel != secondPixel)
					{
						return true;
					}
				}
			}

			return false;
		}
		
		// Counts differing pixels in the square from (X1, Y1) up to but excluding (X2, Y2). When
		// exactly one image is null it returns the full area, for example 75 × 75 = 5625. When
		// sizes differ it returns int.MaxValue. Both exceed the alarm threshold in LoadRainImages.
		public int GetPixelDifference(Bitmap firstImage, Bitmap secondImage, int X1, int Y1, int X2, int Y2, bool _moderateHeavyRainOnly)
		{
			//One image missing
			if((firstImage == null && secondImage != null) || (firstImage != null && secondImage == null))
			{
				//return full rectangle as difference
				return (X2 - X1) * (Y2 - Y1);
			}
			
			//Identical images (no difference)
			if(firstImage == secondImage)
			{	
				return 0;
			}
			
			//Incompatible images (maximum difference)
			if(firstImage.Width != secondImage.Width || firstImage.Height != secondImage.Height)
			{
				return int.MaxValue;
			}
			
			// Clamps all four bounds into 0..width or 0..height. If a clamped X2 or Y2 is not
			// greater than its X1 or Y1, the loops do not run and the result is 0.
			X1 = Math.Min(Math.Max(0, X1), firstImage.Width);
			Y1 = Math.Min(Math.Max(0, Y1), firstImage.Height);

			X2 = Math.Min(Math.Max(0, X2), firstImage.Width);
			Y2 = Math.Min(Math.Max(0, Y2), firstImage.Height);

			int difference = 0;
			
			int firstPixel;
			int secondPixel;
			
			for(int Y = Y1; Y < Y2; Y++)
			{
				for(int X = X1; X < X2; X++)
				{
					firstPixel = firstImage.GetPixel(X, Y);
					secondPixel = secondImage.GetPixel(X, Y);
					
					if(firstPixel != secondPixel)
					{
						// In this mode a changed pixel counts only if the first or the second
						// image shows one of the listed colours there; the else-if keeps the count
						// to one per pixel.
						if(_moderateHeavyRainOnly)
						{
							if(firstPixel == unchecked((int)0xFF000000) || firstPixel == unchecked((int)0xFF006666) || firstPixel == unchecked((int)0xFF009690) || firstPixel == unchecked((int)0xFF00D8C3) || firstPixel == unchecked((int)0xFF280000) || firstPixel == unchecked((int)0xFF780000) || firstPixel == unchecked((int)0xFFC80000) || firstPixel == unchecked((int)0xFFFF0000) || firstPixel == unchecked((int)0xFFFF6400) || firstPixel == unchecked((int)0xFFFFFF00))
							{
								difference++;
							}
							else if(secondPixel == unchecked((int)0xFF000000) || secondPixel == unchecked((int)0xFF006666) || secondPixel == unchecked((int)0xFF009690) || secondPixel == unchecked((int)0xFF00D8C3) || secondPixel == unchecked((int)0xFF280000) || secondPixel == unchecked((int)0xFF780000) || secondPixel == unchecked((int)0xFFC80000) || secondPixel == unchecked((int)0xFFFF0000) || secondPixel == unchecked((int)0xFFFF6400) || secondPixel == unchecked((int)0xFFFFFF00))
							{
								difference++;
							}
						}
						else
						{
							difference++;
						}
					}
				}
			}

			return difference;
		}
		
		// Downloads and decodes the image at the given URL, returning null when the body is empty
		// or cannot be decoded. Only WebException is handled here, with a notification; other
		// exceptions reach the catch in LoadRainImages.
		public Bitmap LoadLatestImageFromBOM(string url)
		{
			//Download image
			try{
				Bitmap tempBitmap = null;
				
				using (var webClient = new WebClient())
				{
					var imageBytes = webClient.DownloadData(url);
					
					if (imageBytes != null && imageBytes.Length > 0)
					{
						tempBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
					}
				}
			
				return tempBitmap;
			}catch (WebException)
            {
                // The time shown is when the failure was caught, in 24-hour HH:mm:ss form.
                ShowMessage("Couldn't load radar image at " + DateTime.Now.ToString("HH:mm:ss"));
                return null;
			}
		}
		
		// Matching is case-insensitive against every entry, names and URLs alike. The selected
		// index is the URL of the matched pair; text that matches nothing keeps the current radar.
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void SetRadarName(string text)
		{
			int matchIn = 0;
			int index = 0;
			
			// Leaves matchIn at the index of the first match, or at the array length when nothing
			// matches.
			foreach(string option in radarAutoCompleteOptions)
			{
				if(string.Equals(text, option, StringComparison.OrdinalIgnoreCase))
				{
					break;
				}
				
				matchIn++;
			}
			
			// A match at index 4, a name, gives 4 − 0 + 1 = 5, and a match at 5, its URL, also
			// gives 5 − 1 + 1 = 5.
			index = matchIn < radarAutoCompleteOptions.Length ? matchIn - matchIn % 2 + 1 : radarURLIndex;
			
			// An unchanged index, including the no-match case, keeps the history but still leads
			// to the download below.
			if(index != radarURLIndex)
			{
				//Then the index has changed
				radarURLIndex = index;
				
				//And images need to be cleared and reloaded
				for(int i = 0; i < rainImage.Length; i++)
				{
					// Emptying every slot makes the next download count as different from slot 0
					// and keeps the old radar's images out of comparisons; SaveValues then deletes
					// their files.
					rainImage[i] = null;
				}

				SaveValues();
			}
			
			// Downloads on the calling thread rather than the worker thread; the two take turns.
			LoadRainImages();
		}
		
		// Posts a notification that opens WeatherAlarmActivity when tapped. SingleTop with
		// ClearTop brings an existing instance forward rather than stacking a new one.
		private void ShowMessage(string Message)
		{
			Intent showPictureIntent = new Intent(this, typeof(WeatherAlarmActivity));
            showPictureIntent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            
            // UpdateCurrent updates an existing pending intent with request code 0 instead of
            // creating a second one.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, 0, showPictureIntent, PendingIntentFlags.UpdateCurrent);
            
            Notification NotificationNotice = new Notification.Builder(this)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
				.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                .SetContentTitle("Weather Alarm Notification")
                .SetContentText(Message)
                .SetSmallIcon(Resource.Drawable.icon)
				.SetLights(Color.Red, 500, 1000)
                .Build();

            NotificationManager notificationManager =
                GetSystemService(Context.NotificationService) as NotificationManager;
            
            // The fixed id 0 makes each new message replace the one already shown rather than add
            // another.
            notificationManager.Notify(0, NotificationNotice);
		}
	}
}
