/*
 * Reports a small device only when the main display is at most 768 wide and at most 1280 high, in
 * pixels: 720×1280 counts as small, 800×1280 does not.
 */
using System;
using Xamarin.Essentials;

namespace Zallanix.Helpers
{
	public class DeviceHelper
	{
		const int smallWightResolution = 768;
		const int smallHeightResolution = 1280;

		public static Boolean IsSmallDevice()
		{
			DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
			var currentWidth = displayInfo.Width;
			var currentHeight = displayInfo.Height;

			if (currentWidth <= smallWightResolution && currentHeight <= smallHeightResolution)
			{
				return true;
			}
			return false;
		}
	}
}
