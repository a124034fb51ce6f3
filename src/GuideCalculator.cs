/*
 * Snaps a dragged or resized rectangle to nearby edges and centres of other regions and produces
 * guide lines to show the match. FindSnap searches each axis on its own, comparing the chosen
 * source edges against every region's edges within a 6-pixel tolerance. SnapRectWithOptions then
 * moves or resizes the rectangle. CreateGuide turns each hit into a segment, which DrawSnapLines
 * paints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public static class GuideCalculator
{
  /// <summary>
  /// Snaps all four sides, which moves rather than resizes the rectangle on both axes.
  /// </summary>
  public static Rectangle SnapRect(Rectangle rect, bool withMargins, IList<HitRegion> regions, out List<MatchInfo> guides)
  {
    return SnapRectWithOptions(rect, withMargins, regions, true, true, true, true, out guides);
  }

  public static Rectangle SnapRectWithOptions(Rectangle rect, bool withMargins, IList<HitRegion> regions, bool snapLeft, bool snapRight, bool snapTop, bool snapBottom, out List<MatchInfo> guides)
  {
    guides = new List<MatchInfo>();
    Rectangle result = rect;
    bool snappedX = FindSnap(rect, withMargins, regions, true, snapLeft, snapRight, out var offsetX, out var positionX, out var targetX);
    if (snappedX)
    {
      // When only the start edge snaps, the rectangle moves and its width shrinks by the same
      // amount, keeping the far edge fixed. X 10, width 50 and offset 3 give X 13, width 47. Width
      // never drops below 1.
      if (snapLeft && !snapRight)
      {
        result.X += offsetX;
        result.Width = Math.Max(1, result.Width - offsetX);
      }
      else if (snapRight && !snapLeft)
      {
        // When only the end edge snaps, just the width grows or shrinks.
        result.Width = Math.Max(1, result.Width + offsetX);
      }
      else
      {
        result.X += offsetX;
      }
    }
    // The Y search uses the original rect, not the X-adjusted one.
    bool snappedY = FindSnap(rect, withMargins, regions, false, snapTop, snapBottom, out var offsetY, out var positionY, out var targetY);
    if (snappedY)
    {
      if (snapTop && !snapBottom)
      {
        result.Y += offsetY;
        result.Height = Math.Max(1, result.Height - offsetY);
      }
      else if (snapBottom && !snapTop)
      {
        result.Height = Math.Max(1, result.Height + offsetY);
      }
      else
      {
        result.Y += offsetY;
      }
    }
    // Guides are built from the final rectangle, so both reflect the applied offsets.
    if (snappedX)
    {
      guides.Add(CreateGuide(true, positionX, result, targetX));
    }
    if (snappedY)
    {
      guides.Add(CreateGuide(false, positionY, result, targetY));
    }
    return result;
  }

  private static bool FindSnap(Rectangle rect, bool withMargins, IList<HitRegion> regions, bool horizontal, bool snapStart, bool snapEnd, out int offset, out int position, out Rectangle target)
  {
    offset = 0;
    position = 0;
    target = Rectangle.Empty;
    if (regions == null || !snapStart && !snapEnd)
    {
      return false;
    }
    // Starting at 7 with a strict less-than accepts only distances up to 6; on ties the first pair
    // found wins.
    int bestDistance = 7;
    int[] sourceEdges = GetSourceEdges(rect, horizontal, snapStart, snapEnd);
    for (int i = 0; i < regions.Count; i++)
    {
      Rectangle regionBounds = regions[i].Bounds;
      if (regionBounds.Width > 0 && regionBounds.Height > 0)
      {
        // Active regions get margin edges 4 pixels outside, just as when withMargins is set.
        int[] targetEdges = GetTargetEdges(regionBounds, horizontal, withMargins || regions[i].IsActive);
        for (int j = 0; j < sourceEdges.Length; j++)
        {
          for (int k = 0; k < targetEdges.Length; k++)
          {
            int delta = targetEdges[k] - sourceEdges[j];
            int distance = Math.Abs(delta);
            if (distance < bestDistance)
            {
              bestDistance = distance;
              offset = delta;
              position = targetEdges[k];
              target = regionBounds;
            }
          }
        }
      }
    }
    return bestDistance <= 6;
  }

  /// <summary>
  /// Moving uses the start, end and centre; a single snapped side uses only that edge.
  /// </summary>
  private static int[] GetSourceEdges(Rectangle rect, bool horizontal, bool snapStart, bool snapEnd)
  {
    if (snapStart && snapEnd)
    {
      if (horizontal)
      {
        return new int[3]
        {
                    rect.Left,
                    rect.Right,
                    rect.Left + rect.Width / 2
        };
      }
      return new int[3]
      {
                rect.Top,
                rect.Bottom,
                rect.Top + rect.Height / 2
      };
    }
    if (snapStart)
    {
      return new int[1]
      {
                horizontal ? rect.Left : rect.Top
      };
    }
    return new int[1]
    {
            horizontal ? rect.Right : rect.Bottom
    };
  }

  private static int[] GetTargetEdges(Rectangle rect, bool horizontal, bool withMargins)
  {
    if (!withMargins)
    {
      if (horizontal)
      {
        return new int[3]
        {
                    rect.Left,
                    rect.Right,
                    rect.Left + rect.Width / 2
        };
      }
      return new int[3]
      {
                rect.Top,
                rect.Bottom,
                rect.Top + rect.Height / 2
      };
    }
    if (horizontal)
    {
      return new int[5]
      {
                rect.Left,
                rect.Right,
                rect.Left + rect.Width / 2,
                rect.Right + 4,
                rect.Left - 4
      };
    }
    return new int[5]
    {
            rect.Top,
            rect.Bottom,
            rect.Top + rect.Height / 2,
            rect.Bottom + 4,
            rect.Top - 4
    };
  }

  private static MatchInfo CreateGuide(bool horizontal, int position, Rectangle rect, Rectangle target)
  {
    // When the target encloses the rectangle with more than 40 pixels to spare in either
    // dimension, the guide spans only the rectangle plus 8 pixels each side. Otherwise it spans
    // both rectangles.
    bool inside = target.Contains(rect) && (target.Width > rect.Width + 40 || target.Height > rect.Height + 40);
    int start;
    int end;
    if (horizontal)
    {
      start = (inside ? (rect.Top - 8) : (Math.Min(rect.Top, target.Top) - 8));
      end = (inside ? (rect.Bottom + 8) : (Math.Max(rect.Bottom, target.Bottom) + 8));
    }
    else
    {
      start = (inside ? (rect.Left - 8) : (Math.Min(rect.Left, target.Left) - 8));
      end = (inside ? (rect.Right + 8) : (Math.Max(rect.Right, target.Right) + 8));
    }
    // Found holds the axis flag, Start the snapped coordinate, and Length and Line the segment's
    // start and end, as DrawSnapLines reads them.
    return new MatchInfo
    {
      Found = horizontal,
      Start = position,
      Length = start,
      Line = end
    };
  }

  public static void DrawSnapLines(Graphics graphics, IList<MatchInfo> guides, Point origin)
  {
    if (guides == null || guides.Count == 0)
    {
      return;
    }
    using (Pen pen = new Pen(Color.FromArgb(255, 80, 170)))
    {
      for (int i = 0; i < guides.Count; i++)
      {
        MatchInfo guide = guides[i];
        // When Found is set, a vertical line is drawn at x = Start from y = Length to y = Line;
        // otherwise a horizontal one. All lines are shifted by origin.
        if (guide.Found)
        {
          graphics.DrawLine(pen, guide.Start + origin.X, guide.Length + origin.Y, guide.Start + origin.X, guide.Line + origin.Y);
        }
        else
        {
          graphics.DrawLine(pen, guide.Length + origin.X, guide.Start + origin.Y, guide.Line + origin.X, guide.Start + origin.Y);
        }
      }
    }
  }
}
