using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
#pragma warning disable 1591

namespace alvinor
{
    static class ValueFinder
    {
        // How many decimal places to round findings to. Not being very precise with this, so that false
        // positives are found even if they appear to be past a root.
        public const int PrecisionDecimals = 5;

        // Uses the slope and y change to locate areas to search more closely. Searches for mins
        // instead of maxes
        // If your function is not piecewise linear, you'll need to modify this to find your function.
        public static IEnumerable<PointD> FindMins(Formula.OneArgEvalDelegate eval, RectangleD rect, double[] xs, double[] ys)
        {
            return FindMinMax(eval, rect, xs, ys, true);
        }

        public static IEnumerable<PointD> FindMaxes(Formula.OneArgEvalDelegate eval, RectangleD rect, double[] xs, double[] ys)
        {
            return FindMinMax(eval, rect, xs, ys, false);
        }

        static IEnumerable<PointD> FindMinMax(Formula.OneArgEvalDelegate eval, RectangleD rect, double[] xs, double[] ys, bool wantMin)
        {
            var targetPrecision = TargetPrecision;
            // Points below this line cannot be reported, and neither can points above rect.Top.
            var searchMinY = rect.Top - rect.Height;     //A bit off the bottom so that it avoids false positives near the bottom

            //Go through all the spaces between the line marker windows
            for (var i = 1; i < xs.Length - 1; i++)
            {
                var y = ys[i];

                //If a max, needs to have the y values on both sides below it and it needs to be greater than searchMinY. (Vice versa for min)
                if (y >= searchMinY && y <= rect.Top && (wantMin && y < ys[i - 1] && y < ys[i + 1] ||
                    !wantMin && y > ys[i - 1] && y > ys[i + 1]))
                {
                    double xResult = xs[i];
                    // The step starts at half the sample spacing and halves each pass. For
                    // example, a spacing of 0.01 gives a step of 0.005, which takes about 16
                    // halvings to fall below 1e-7.
                    double xChange = (xs[i] - xs[i - 1]) / 2;

                    //Bisect to find the exact x, hence y, where it is a max or min, until we're close enough to the real point (ie. xChange < target)
                    //  Coinflip at each iteration, chooses the smaller of the two
                    while (xChange > targetPrecision)
                    {
                        var minusValue = eval(xResult - xChange);
                        var plusValue = eval(xResult + xChange);

                        // The point only moves when a side is strictly better, and the minus side
                        // is tried first. If neither side improves, only the step shrinks.
                        if (wantMin && minusValue < y || !wantMin && minusValue > y)
                        {
                            xResult -= xChange;
                            y = minusValue;
                        }
                        else if (wantMin && plusValue < y || !wantMin && plusValue > y)
                        {
                            xResult += xChange;
                            y = plusValue;
                        }

                        xChange /= 2;
                    }


                    yield return new PointD(xResult, y);
                }
            }
        }

        public static IEnumerable<PointD> FindRoots(Formula.OneArgEvalDelegate eval, RectangleD rect, double[] xs, double[] ys)
        {
            var targetPrecision = TargetPrecision;
            var minY = rect.Top - rect.Height;               //A bit off the bottom so that it avoids false positives near the bottom
      
            for (var i = 0; i < xs.Length - 1; i++)
            {
                var y = ys[i];
                // A sample lying exactly on the axis starts one search, from the interval that
                // begins at it; the last sample begins none, so the interval ending at it is taken.
                if (y >= minY && y <= rect.Top && (y <= 0 && ys[i + 1] > 0 ||       // Line switches sides of x-axis
                    y >= 0 && ys[i + 1] < 0 || y != 0 && ys[i + 1] == 0 && i == xs.Length - 2))
                {
                    var xBot = xs[i];
                    var xTop = xs[i + 1];

                    while (Math.Abs(xTop - xBot) > targetPrecision) //Bisects until points are very close (within precision)
                    {
                        var xMid = (xTop + xBot) / 2;
                        // A positive product means no sign change in the lower half. If eval(xBot)
                        // is exactly zero the product is 0, so xTop keeps moving down toward xBot.
                        if (eval(xBot) * eval(xMid) > 0)    // Set the endpoint where it didn't cross x-axis
                            xBot = xMid;
                        else
                            xTop = xMid;
                    }

                    var x = (xTop + xBot) / 2;
                    // The y is re-evaluated so the returned point lies on the curve, not on the
                    // sample line.
                    y = eval(x);

                    yield return new PointD(x, y);
                }
            }
        }

        public static IEnumerable<double> FindJumps(Formula.OneArgEvalDelegate eval, double min, double max, IList<double> xs, IList<double> ys)
        {
            var targetPrecision = TargetPrecision;
            
            //Algorithm finds buggy things at boundary which we've set to be the input variable's min and max, so we
            //  start with a smaller window: (min - spaceBetweenWindows, max - spaceBetweenWindows)
            if(xs.Count < 2)
                yield break;
            
            var found = 0;  // Break out of loops after it's done finding 500 (arbitrary)
            // This assumes the samples are evenly spaced. Later midpoints and the window bounds
            // rely on it.
            var spaceBetweenWindows = xs[1] - xs[0];

            for (var i = 0; i < xs.Count - 1; i++)
            {
                if (xs[i] < min - spaceBetweenWindows || xs[i] > max - spaceBetweenWindows) continue;

                var slope = (ys[i + 1] - ys[i]) / (xs[i + 1] - xs[i]);

                // Written as a negation so that a NaN slope is skipped as well.
                if (!(Math.Abs(slope) > 1)) continue;

                var xBot = xs[i];
                var xTop = xs[i + 1];

                // With even spacing this is the midpoint of the interval, so a value between both
                // ends means a smooth steep rise rather than a jump.
                var mid = eval(xBot + spaceBetweenWindows / 2);
                var sawChange = (ys[i] < mid && mid < ys[i + 1]) || (ys[i] > mid && mid > ys[i + 1]);     //Function has a root in the middle

                if (sawChange)
                    continue;                                                                     // Trust the other algorithms the find the things we see, and don't try to find it here

                while (Math.Abs(xTop - xBot) > targetPrecision)                                  // Bisect to get closer on a change we see
                {
                    mid = (xTop + xBot) / 2;
                    var fBot = eval(xBot);
                    var fMid = eval(mid);
                    var fTop = eval(xTop);

                    // This keeps the half whose ends differ more, which is the half holding the
                    // jump.
                    if (Math.Abs(fMid - fBot) < Math.Abs(fMid - fTop))  // Whichever is closest to the middle, set the OTHER to be the middle
                        xBot = mid;
                    else
                        xTop = mid;
                }

                // Candidates that land outside min..max are dropped, but they still count toward
                // the limit below.
                if (mid >= min && mid <= max)
                    yield return mid;

                if (++found > 500)
                    yield break;
            }
        }

        /// <summary>
        /// This is 1e-7, finer than the PrecisionDecimals rounding, so bisection error stays below
        /// the displayed digits.
        /// </summary>
        static double TargetPrecision { get { return 1.0 / Math.Pow(10, 7); } }
    }
}
