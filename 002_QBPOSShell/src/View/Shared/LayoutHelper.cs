/*
 * Picks a column count for a list of item sizes and turns it into rectangles: OptimizeHorizontally
 * scores every count against a clipping size, and ColumnWidths, ColumnLefts and HorizontalLayout
 * place items round-robin into columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace QBPOSShell.View.Shared
{
  public static class LayoutHelper
  {
    public static IEnumerable<IGrouping<int, T>> GroupHorizontally<T>(this IEnumerable<T> source, int groupCount)
    {
      // Item i goes to group i % groupCount, so 5 items in 2 groups give columns {0,2,4} and
      // {1,3}.
      return source.Select((x, i) => new {x, i}).GroupBy(y => y.i % groupCount, y => y.x);
    }

    public static double MaxHeight<TKey>(this IEnumerable<IGrouping<TKey, Size>> source)
    {
      return source.Max(x => x.Sum(y => y.Height));
    }
    
    public static double TotalWidth<TKey>(this IEnumerable<IGrouping<TKey, Size>> source)
    {
      return source.Sum(x => x.Max(y => y.Width));
    }

    public static double[] ColumnWidths<TKey>(this IEnumerable<IGrouping<TKey, Size>> source)
    {
      return source.Select(x => x.Max(y => y.Width)).ToArray();
    }

    public static double[] ColumnLefts(this IEnumerable<double> widths)
    {
      // Each width becomes the running sum before it: [100, 150, 80] gives [0, 100, 250].
      var result = widths.ToArray();
      var left = 0.0;
      for (int i = 0; i < result.Length; ++i)
      {
        var width = result[i];
        result[i] = left;
        left += width;
      }
      return result;
    }

    public static IEnumerable<IGrouping<int, Size>> OptimizeHorizontally(this IEnumerable<Size> source,
      Size clippingSize)
    {
      var optimized = Enumerable.Range(1, source.Count()).Select(x => source.GroupHorizontally(x).Memoize()).Select(
        x => new {group = x, h = x.MaxHeight(), w = x.TotalWidth()}).Select(
          x => new {x.group, aspect = x.h/x.w, clipV = clippingSize.Height - x.h, clipH = clippingSize.Width - x.w})
        .OrderBy(x => x.aspect).Memoize();

      // Candidates run by height/width ascending, so the first fit is the widest; if it is still
      // taller than wide it wins, else the fit with the largest aspect not above 1.
      var fits = optimized.Where(x => x.clipH >= 0 && x.clipV >= 0);
      var fit = fits.FirstOrDefault();
      if (fit != null)
      {
        if (fit.aspect > 1.0)
        {
          return fit.group;
        }
        return fits.Where(x => x.aspect <= 1.0).LastOrDefault().group;
      }

      // With no fit, among candidates narrower than the clip the one with most vertical room left
      // wins, else the last, tallest-aspect candidate.
      var doublePanels = optimized.Where(x => x.clipH > 0).OrderBy(x => x.clipV);
      var doubleResult = doublePanels.LastOrDefault();

      if (doubleResult == null)
      {
        return optimized.LastOrDefault().group;
      }

      return doubleResult.group;
    }

    public static IEnumerable<Rect> HorizontalLayout(this IEnumerable<Size> source, double[] colWidths)
    {
      return EnumerableEx.Defer(() =>
      {
        // Deferred so each enumeration starts with fresh column tops.
        var tops = new double[colWidths.Length];
        var nCols = colWidths.Length;
        var lefts = colWidths.ColumnLefts();
        return source.Select((s, i) =>
        {
          var col = i%nCols;
          var rect = new Rect(lefts[col], tops[col], colWidths[col], s.Height);
          tops[col] = rect.Bottom;
          return rect;
        });
      });
    }
  }
}
