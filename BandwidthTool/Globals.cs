/*
 * Keeps mutable static state shared across the program: drop counters, rates, timing, adjustment
 * and configuration flags, and one text buffer.
 */
using System;
using System.Text;

public class Globals
{
    /// <summary>
    /// These unsigned counters, like the other uninitialized fields, start at their default of
    /// zero.
    /// </summary>
    public static UInt32 processingDrops;
    public static UInt32 ethernetDrops;
    public static UInt32 triggerDrops;
    public static double ethernetRate;
    public static int _ticks;
    public static TimeSpan timeDiff;
    /// <summary>
    /// Begins at the upper bound, 100, rather than the minimum of 20.
    /// </summary>
    public static int tRate = Constants.MaxTransmitRate;
    public static Double fRate = 0;
    public static int tRate_Reduction = 10;
    public static double reductionRate = 0;
    public static bool toAdjust = false;
    public static bool complete = false;
    public static bool toEndConfigue = false;
    public static bool displayBox = false;
    public static int configOption = 0;
    /// <summary>
    /// One StringBuilder instance reached by every caller through this static field.
    /// </summary>
    public static StringBuilder sb = new StringBuilder();
    /// <summary>
    /// Captured once, when the Globals type is first initialized, not on each access.
    /// </summary>
    public static DateTime start = DateTime.Now;
}
