/*
 * Static helpers shared by the controls: blending colors into ARGB integers, querying window
 * styles and the cursor through NativeMethods, stepping a number up or down in magnitude-aware
 * steps, formatting values with SI prefixes, timing with the performance counter, copying
 * arbitrary arrays into float matrices, and converting Celsius temperatures. The only shared state
 * is the cached counter frequency that GetCurrentTime fills on first use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace ULx
{
   [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
   internal class Utility
   {
      internal const string DegCSymbol = "\u00B0" + "C";
      internal const string DegFSymbol = "\u00B0" + "F";
      internal const string DegKSymbol = "K";

      /// <summary>
      /// Zero means not yet queried; GetCurrentTime fills it once and divides by it on every call.
      /// </summary>
      private static long performanceFrequency = 0;


      /// <summary>
      /// Private so the class cannot be instantiated; every member is static.
      /// </summary>
      private Utility()
      {
      }


      /// <summary>
      /// Interpolates each channel linearly, so blendFactor 1 gives alphaColor and 0 gives
      /// betaColor; at 0.5, red channels of 200 and 100 give 150. Fractions are truncated by the
      /// byte cast, and factors are expected within 0 to 1.
      /// </summary>
      public static int ColorBlending(float blendFactor, Color alphaColor, Color betaColor)
      {
         byte alphaFactor = (byte)(blendFactor * alphaColor.A + (1 - blendFactor) * betaColor.A);
         byte redBlend = (byte)(blendFactor * alphaColor.R + (1 - blendFactor) * betaColor.R);
         byte greenBlend = (byte)(blendFactor * alphaColor.G + (1 - blendFactor) * betaColor.G);
         byte blueBlend = (byte)(blendFactor * alphaColor.B + (1 - blendFactor) * betaColor.B);

         return Color.FromArgb(alphaFactor, redBlend, greenBlend, blueBlend).ToArgb();
      }

      /// <summary>
      /// Scales only the alpha channel; factor 0.5 on alpha 255 gives 127 after truncating 127.5.
      /// </summary>
      public static int AlphaAdjust(float alphaFactor, Color color)
      {
         byte adjustedAlpha = (byte)(alphaFactor * color.A);
         return Color.FromArgb(adjustedAlpha, color.R, color.G, color.B).ToArgb();
      }

      /// <summary>
      /// Factors of 0.5 or more use brightColor and smaller ones darkColor, with alpha scaled by
      /// twice the distance from 0.5. So 0.5 is fully transparent, 0 and 1 keep full alpha, and
      /// 0.75 gives brightColor at half its alpha.
      /// </summary>
      public static int ContrastAdjust(float contrastFactor, Color brightColor, Color darkColor)
      {
         Color contrastColor = (contrastFactor >= 0.5 ? brightColor : darkColor);
         float adjustmentFactor = 2 * Math.Abs((contrastFactor - 0.5f));
         byte adjustedAlpha = (byte)(adjustmentFactor * contrastColor.A);
         return Color.FromArgb(adjustedAlpha, contrastColor.R, contrastColor.G, contrastColor.B).ToArgb();
      }

      internal static bool IsLayeredForm(IntPtr hWnd)
      {
         // The form counts as layered only when the WS_EX_LAYERED bit is set in its extended
         // window style.
         int exstyle = NativeMethods.GetWindowLong(hWnd, NativeMethods.GWL_EXSTYLE);
         if ((exstyle & NativeMethods.WS_EX_LAYERED) == 0)
         {
            return false;
         }

         return true;
      }


      internal static MouseEventArgs GenerateMouseEventArgs(Control control)
      {
         NativeMethods.POINT pt = new NativeMethods.POINT();
         Point screenLocation = new Point();

         // A zero return from GetCursorPos means failure, and the fallback is an event at client
         // point (0,0); otherwise the screen position is converted to the control's client
         // coordinates, with no buttons, clicks or wheel delta.
         if (NativeMethods.GetCursorPos(ref pt) != 0)
         {
            screenLocation.X = pt.X;
            screenLocation.Y = pt.Y;

            return new MouseEventArgs(MouseButtons.None, 0,
               control.PointToClient(screenLocation).X,
               control.PointToClient(screenLocation).Y,
               0);
         }

         return new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0);

      }


      internal static void SmartAdjust(ref float value, float upperLimit, float lowerLimit, AdjustLevel adjusLevel, AdjustDirection adjustDirection)
      {
         // Uses a minimum step of 0.001.
         SmartAdjust(ref value, upperLimit, lowerLimit, 0.001f, adjusLevel, adjustDirection);
      }

      /// <summary>
      /// Moves value one step up or down, with the step sized from the value's own order of
      /// magnitude and the level. The arithmetic runs in whole millionths held in Int64, and the
      /// result is clamped between lowerLimit and upperLimit. Note that the upper limit comes
      /// before the lower one in the parameter list.
      /// </summary>
      internal static void SmartAdjust(ref float value, float upperLimit, float lowerLimit, float minAdjustment, AdjustLevel adjusLevel, AdjustDirection adjustDirection)
      {

         // round minAdjustment to 6 decmial places
         minAdjustment = (Int64)Math.Round(Math.Abs(minAdjustment) * 1000000) / 1000000.0f;

         // round value to integer multiple of minAdjustment
         value = (Int64)Math.Round(minAdjustment * (Math.Round(value / minAdjustment)) * 1E6) / 1000000.0f;

         // A value that rounds below one minimum step starts from zero: Fine, Medium and Coarse
         // give 1, 10 or 100 minimum steps, negated when going down. With the default 0.001, a
         // Coarse step down gives -0.1.
         if (Math.Abs(value) < minAdjustment)
         {
            if ((value < 0 && adjustDirection == AdjustDirection.Up) ||
               (value > 0 && adjustDirection == AdjustDirection.Down))
            {
               value = 0;
            }
            else
            {
               switch (adjusLevel)
               {
                  case AdjustLevel.Fine:
                     value = minAdjustment;
                     break;

                  case AdjustLevel.Medium:
                     value = 10 * minAdjustment;
                     break;

                  case AdjustLevel.Coarse:

                     value = 100 * minAdjustment;
                     break;
               }

               if (adjustDirection == AdjustDirection.Down)
               {
                  value = value * -1;
               }

            }

            // Clamped even on this early return, so the first step from zero never leaves the
            // limits.
            value = Math.Max(lowerLimit, Math.Min(upperLimit, value));
            return;
         }

         // minstep and absvalue are in millionths: a minimum of 0.001 gives 1000, and a value of
         // 2.5 gives 2500000, whose order of magnitude is 6.
         Int64 minstep = (Int64)Math.Round(Math.Abs(minAdjustment) * 1E6);
         Int64 absvalue = (Int64)Math.Round(Math.Abs(minAdjustment * (Math.Round(value / minAdjustment))) * 1E6);
         // The sign is kept apart so stepping works on the magnitude and is reapplied when the
         // result is rebuilt.
         Int64 sign = Math.Sign(value);

         // calculate order of magnitude for current value
         Int64 magnitude = (Int64)Math.Floor(Math.Log10(absvalue));

         // calculate a preliminary step based on the current value
         Int64 step = (Int64)Math.Pow(10, (magnitude - (int)adjusLevel));

         // if we are adjusting down and across an order of magnitude
         // use a step of the next lower order of magnitude instead
         if ((Int64)Math.Floor(Math.Log10(absvalue + (int)adjustDirection * step)) < magnitude)
         {
            // This applies when adding the direction-signed step would drop the magnitude. For
            // example, absvalue 1000000 (1.0) with a step of 100000 going down would reach 900000,
            // magnitude 5, so the step shrinks to 10000 and the result is 0.99 rather than 0.9.
            step = step / 10;

            if (adjusLevel == AdjustLevel.Fine)
            {
               // This is the digit of absvalue at the reduced step's place. Fine level moves that
               // many steps when the digit is 5 or more, otherwise one more than the digit; a
               // digit of 7 gives 7 steps and a digit of 2 gives 3.
               Int64 units_digit = absvalue % (10 * step) / step;
               if (units_digit >= 5)
               {
                  step = step * units_digit;
               }
               else
               {
                  step = step * (units_digit + 1);
               }
            }
         }

         // apply the minimum step
         step = Math.Max(minstep, step);

         // apply user selected adjustment direction (increment / decrement)
         if (adjustDirection == AdjustDirection.Up)
         {
            // Dividing by 1E6f turns millionths back into the float value before clamping.
            value = Math.Max(lowerLimit, Math.Min(upperLimit, (sign * absvalue + step) / 1E6f));
         }
         else
         {
            value = Math.Max(lowerLimit, Math.Min(upperLimit, (sign * absvalue - step) / 1E6f));
         }

         // Results smaller than one minimum step snap to exactly zero.
         if (Math.Abs(value) < minAdjustment)
         {
            value = 0;
         }
      }


      /// <summary>
      /// Returns a decade-based increment. The decrement thresholds are strict decade boundaries
      /// and the increment thresholds sit just below them, so at exactly 1000 a decrement uses 1
      /// (giving 999) while an increment uses 10 (giving 1010). Zero and negative values get
      /// 0.000001.
      /// </summary>
      internal static float GetIncrement(float value, Direction direction)
      {
         if (direction == Direction.Decrement)
         {
            if (value > 1000000F) return 10000;
            else if (value > 100000F) return 1000;
            else if (value > 10000F) return 100;
            else if (value > 1000F) return 10;
            else if (value > 100F) return 1;
            else if (value > 10F) return 0.1F;
            else if (value > 1F) return 0.01F;
            else if (value > 0.1F) return 0.001F;
            else if (value > 0.01F) return 0.0001F;
            else if (value > 0.001F) return 0.00001F;
            else return 0.000001F;
         }
         else
         {
            if (value > 999999.9F) return 10000;
            else if (value > 99999.9F) return 1000;
            else if (value > 9999.9F) return 100;
            else if (value > 999.9F) return 10;
            else if (value > 99.9F) return 1;
            else if (value > 9.9F) return 0.1F;
            else if (value > 0.99F) return 0.01F;
            else if (value > 0.099F) return 0.001F;
            else if (value > 0.0099F) return 0.0001F;
            else if (value > 0.00099F) return 0.00001F;
            else return 0.000001F;
         }
      }

      /// <summary>
      /// Picks an SI prefix and a number of decimals so the text has about four significant digits.
      /// Each branch scales the magnitude and moves on once it reaches 9995, the point where a
      /// value such as 9.995 would round up to 10.000 in its format. For example, 0.0025 reaches
      /// 2500 at the 1e6 test and prints 2.500m. Very small values stay in nano, so 1e-12 prints
      /// 0.001n.
      /// </summary>
      internal static string MeasureString(float value, string units)
      {
         if (float.IsNaN(value))
         {
            return "?" + units;
         }

         // Zero gets a fixed text instead of passing through the prefix tests.
         if (value == 0.0f)
         {
            return "0.00" + units;
         }
         else if (Math.Truncate(Math.Abs(value * 1e12f)) < 9995)
         {
            // The width-5 padding from the format is removed again by Trim.
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.000}n" + units, value * 1e9f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e11f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.00}n" + units, value * 1e9f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e10f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:00}n" + units, value * 1e9f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e9f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.000}" + "µ" + units, value * 1e6f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e8f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.00}" + "µ" + units, value * 1e6f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e7f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:00}" + "µ" + units, value * 1e6f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e6f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.000}m" + units, value * 1e3f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e5f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.00}m" + units, value * 1e3f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e4f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.0}m" + units, value * 1e3f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e3f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.000}" + units, value).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e2f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.00}" + units, value).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e1f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.0}" + units, value).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e0f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.000}k" + units, value * 0.001f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e-1f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.00}k" + units, value * 0.001f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e-2f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.0}k" + units, value * 0.001f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e-3f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.000}M" + units, value * 1e-6f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e-4f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.00}M" + units, value * 1e-6f).Trim();
         }
         else if (Math.Truncate(Math.Abs(value * 1e-5f)) < 9995)
         {
            return String.Format(CultureInfo.InvariantCulture, "{0,5:0.0}M" + units, value * 1e-6f).Trim();
         }
         else
         {
            // Magnitudes past the mega range fall back to exponential notation with one decimal.
            return String.Format(CultureInfo.InvariantCulture, "{0:e1}" + units, value);
         }

      }

      /// <summary>
      /// Finds the prefix and decimal count for value the same way MeasureString does, writes the
      /// text into displayValue and returns a rounded number in adjustedValue. The check threshold
      /// shrinks tenfold on each pass, the decimal count cycles 2, 1, 0, and after every third pass
      /// the factor drops a thousandfold and the label advances. For example, 0.0025 matches on the
      /// seventh pass with factor 1000 and label m, and gives 2.50m.
      /// </summary>
      internal static void AdjustScaleValue(float value, out float adjustedValue, ref string displayValue)
      {
         float factor = 1.0E+9F;
         float check = 1.0E+12F;
         int dpCount = 2;


         adjustedValue = value;

         string[] labels =
         {
            "n", "µ", "m", "", "k", "M", "G", "T"
         };

         int labelIndex = 0;
         // Examine the supplied parameter to better select the displayed value/unit information.
         for (int i = 0; i < 22; i++)
         {
            if (Math.Truncate(Math.Abs(value * check)) < 9995)
            {
               adjustedValue = factor * value;
               break;
            }

            check = check / 10;
            dpCount--;

            if (dpCount < 0)
            {
               factor = factor / 1000;
               dpCount = 2;
               labelIndex++;
            }
         }

         adjustedValue = (float)Math.Round(adjustedValue, dpCount);

         string[] units = { "", "0", "00" };
         // This builds a width-4 format with 2, 1 or 0 decimals, which is wrapped in braces when
         // used.
         string format = string.Format("0,4:0.{0}", units[dpCount]);

         if (adjustedValue == 0)
         {
            displayValue = string.Format("{" + format + "}", adjustedValue);
         }
         else if (Math.Abs(adjustedValue) < 1.0E6)
         {
            displayValue = string.Format("{" + format + "}" + labels[labelIndex], adjustedValue);
         }
         else
         {
            // Scaled values of a million or more use exponential notation.
            displayValue = string.Format("{0:e0}", adjustedValue);
         }

         // If too big a number for exponential notation, remove +0-s
         if (displayValue.Contains("e+"))
         {
            // The e0 format writes at least three exponent digits, so zeros after the plus sign
            // are removed one at a time from the end; 1e+006 becomes 1e+06 and then 1e+6.
            int plus = displayValue.IndexOf("+");

            for (int i = displayValue.Length - 1; i > plus; i--)
            {
               if ((displayValue[i] == '0' && displayValue[i - 1] == '+') ||
                  ((displayValue[i] == '0' && displayValue[i - 1] == '0')))
               {
                  displayValue = displayValue.Remove(i, 1);
               }
            }

         }

         // Only a positive value with a fractional part returns its rounded form converted back to
         // the original units; whole and negative values are returned unchanged.
         if (value > (float)Math.Truncate(value))
            adjustedValue = adjustedValue / factor;
         else
            adjustedValue = value;
      }






      internal static double GetCurrentTime()
      {
         long now = 0;

         if (performanceFrequency == 0)
         {
            NativeMethods.QueryPerformanceFrequency(ref performanceFrequency);
         }

         NativeMethods.QueryPerformanceCounter(ref now);

         // Counter ticks divided by ticks per second give a time in seconds.
         return (double)now / performanceFrequency;
      }

      internal static double GetElapsedTime(double previousTime, double currentTime)
      {
         // A current time earlier than the previous one is treated as a counter wrap, adding the
         // full Int64 range in seconds. The frequency is queried again into a local that hides the
         // cached field.
         if (currentTime < previousTime)
         {
            Int64 performanceFrequency = 0;
            NativeMethods.QueryPerformanceFrequency(ref performanceFrequency);
            currentTime = currentTime + ((double)Int64.MaxValue / performanceFrequency);
         }

         return currentTime - previousTime;
      }


      /// <summary>
      /// Returns the text No Errors on success, or a message describing the first problem.
      /// freshData always has scanWidth rows: 1D input fills row 0 only, and 2D input copies the
      /// first min(rows, scanWidth) rows, leaving any unused rows at zero.
      /// </summary>
      internal static string ParseDataArray(object externalData, int scanWidth, out float[,] freshData)
      {
         freshData = null;

         string errorMessage = "No Errors";
         // Null and non-array input return before freshData is allocated, so it stays null.
         if (externalData == null || !externalData.GetType().IsArray)
         {
            errorMessage = "Data must be 1D or 2D array of numeric values.";
            return errorMessage;         
         }

         Array dataArray = externalData as Array;

         if (dataArray.Length < 1 || dataArray.Rank > 2)
         {
            errorMessage = "Data must be 1D or 2D array of numeric values with at least one element.";
            return errorMessage;
         }

         if (dataArray.Rank == 1)
         {
            freshData = new float[scanWidth, dataArray.Length];

            for (int j = 0; j < dataArray.Length; j++)
            {
               try
               {
                  // A value that cannot convert stops the copy, leaving freshData partly filled,
                  // and the message reports its index.
                  freshData[0, j] = Convert.ToSingle(dataArray.GetValue(j), CultureInfo.InvariantCulture);
               }
               catch
               {
                  errorMessage = string.Format(CultureInfo.InvariantCulture, "Data contains invalid values at index {0}.", j);
                  break;
               }
            }
         }

         if (dataArray.Rank == 2)
         {
            freshData = new float[scanWidth, dataArray.GetLength(1)];

            for (int i = 0; i < Math.Min(dataArray.GetLength(0), scanWidth) ; i++)
            {
               for (int j = 0; j < dataArray.GetLength(1); j++)
               {
                  try
                  {
                     freshData[i, j] = Convert.ToSingle(dataArray.GetValue(i, j), CultureInfo.InvariantCulture);
                  }
                  catch
                  {
                     errorMessage = string.Format(CultureInfo.InvariantCulture, "Data contains invalid values at index ({0},{1}).", i, j);
                     break;
                  }
               }

               // The inner break leaves only the column loop, so this check also ends the row
               // loop.
               if (errorMessage != "No Errors")
               {
                  break;
               }
            }
         }

         return errorMessage;
      }


      internal static float DegCtoF(float degC)
      {
         // For example, 100 gives 212.
         return (32 + 1.8F * degC);
      }

      internal static float DegCtoK(float degC)
      {
         // For example, 0 gives 273.15.
         return (degC + 273.15F);
      }
   }
}
