using System;

namespace BelsaBex.Communications
{
	/// <summary>
	/// Converts between a drive's 16-bit internal speed and RPM or Hz. The speed range scaling is a
	/// bit shift; pole pairs of 0 selects Hz.
	/// </summary>
	public static class LegacySpeedConverter
	{
		/// <summary>
		/// Zero pole pairs is the only value treated as "no RPM". Negative pole pairs still pass
		/// and flip the sign of results.
		/// </summary>
		public static bool IsRpmValueAvailable(int polePairs)
		{
			return polePairs != 0;
		}

		/// <summary>
		/// Converts an Opticon internal speed into an actual speed and units.<br/>
		/// Ex. -1536 with 2 pole pairs and a speed scaling of 4 would convert to -1536 multiplied by 2^4, or -24576, divided by 2. This is then rounded to -12288 RPM.<br/>
		/// Ex. 1536 with 0 pole pairs and a speed scaling of 1 would convert to 1536 multiplied by 2^1, or 3072, divided by 60. This is then rounded to 51.2 Hz.
		/// </summary>
		/// <param name="internalSpeed">Value of speed given by the drive</param>
		/// <param name="polePairs">Pole pairs of motor. If 0, the units will be Hz.</param>
		/// <param name="speedRangeScaling">Bit shift to be applied to the internal speed</param>
		/// <param name="units">Speed units of result</param>
		/// <returns>The actual speed in the returned units</returns>
		public static decimal ConvertInternalSpeedToActual(int internalSpeed, int polePairs, int speedRangeScaling, out SpeedUnit units)
		{
			// Convert to a 16-bit value, for hexdump >> speedRange (dump is the two's complement of actual)
			internalSpeed = (short)internalSpeed;

			decimal convertedSpeed;
			int roundTo = 0;
			if (IsRpmValueAvailable(polePairs))
			{
				// The shift is done in int before the cast to decimal. A large scaling can
				// overflow silently, e.g. 32767 << 17 wraps negative.
				convertedSpeed = ((decimal)(internalSpeed<<speedRangeScaling) / polePairs);
				units = SpeedUnit.Rpm;
			}
			else
			{
				// Hz path: 1536 << 1 = 3072, and 3072 / 60 = 51.2, kept to one decimal place.
				convertedSpeed = ((decimal)(internalSpeed << speedRangeScaling) / 60.0M);
				units = SpeedUnit.Hz;
				roundTo = 1;
			}

			// Round result
			return decimal.Round(convertedSpeed, roundTo);
		}

		/// <summary>
		/// Converts an actual requested speed into the internal speed.
		/// </summary>
		/// <param name="actualSpeed">Actual speed to run motor at</param>
		/// <param name="polePairs">Pole pairs of motor</param>
		/// <param name="speedRangeScaling">Bit shift to be applied to the actual speed</param>
		/// <param name="units">Units to use for conversion</param>
		/// <returns>The internal speed value</returns>
		/// <exception cref="ArgumentException">Thrown when units are RPM and polePairs is 0</exception>
		public static int ConvertActualSpeedToInternal(decimal actualSpeed, int polePairs, int speedRangeScaling, SpeedUnit units)
		{
			int internalSpeed;

			if (units == SpeedUnit.Rpm)
			{
				if (IsRpmValueAvailable(polePairs))
				{
					// The fraction is cut off before multiplying. For example 1500.9 RPM with 2
					// pole pairs gives 1500 * 2 = 3000.
					internalSpeed = (int)actualSpeed * polePairs;
				}
				else
				{
					throw new ArgumentException("units cannot be RPM if polePairs = 0");
				}
			}
			else
			{
				// The whole product is truncated. 51.2 Hz * 60 = 3072, and 600 Hz * 60 = 36000 is
				// shifted down below without wrapping to a negative value.
				internalSpeed = (int)(actualSpeed * 60);
			}

			// bit shift down (to accommodate higher speeds)
			return internalSpeed >> speedRangeScaling;
		}
	}
}
