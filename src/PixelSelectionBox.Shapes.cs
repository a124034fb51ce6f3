/*
 * Turns lines, rectangles and ellipses into lazy sequences of integer pixel coordinates. Each
 * shape has its own enumerator class that also serves as its own enumerable. The helper methods
 * create an enumerator in state -2 with its public shape fields set. The first GetEnumerator call
 * on the creating thread switches it to state 0 and returns it; any other call returns a copy
 * starting at 0. MoveNext does its setup in state 0, stores its loop position and state 1 before
 * each yield, and returns false in any other state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Cyotek.Windows.Forms;

public sealed partial class PixelSelectionBox : ImageBox {
    /// <summary>
    /// Pixels of the line from start to end, both included.
    /// </summary>
    private static IEnumerable<Point> GetLinePoints(Point start, Point end) {
        // Starting in state -2 lets the first GetEnumerator call on this thread reuse this object
        // as the enumerator. Every later call gets an independent copy, so the sequence can be
        // enumerated more than once.
        return new LinePixelEnumerator(-2) { start = start, end = end };
    }
    /// <summary>
    /// Pixels of bounds: all of them when filled, else the one-pixel frame.
    /// </summary>
    private static IEnumerable<Point> GetRectanglePoints(Rectangle bounds, bool filled) {
        // A zero width or height yields no pixels, because one of the scan loops never runs.
        // Pixels come row by row from top to bottom, each row scanned left to right.
        return new BorderPixelEnumerator(-2) { bounds = bounds, filled = filled };
    }
    /// <summary>
    /// Pixels of the ellipse inscribed in bounds: its inside when filled, else its outline.
    /// </summary>
    private static IEnumerable<Point> GetEllipsePoints(Rectangle bounds, bool filled) {
        return new EllipsePixelEnumerator(-2) { bounds = bounds, filled = filled };
    }
    /// <summary>
    /// An ellipse in image coordinates; a pixel is inside when its centre is.
    /// </summary>
    private sealed class EllipseShape {
        public double CenterX;
        public double CenterY;
        public double RadiusX;
        public double RadiusY;
        public bool Contains(int x, int y) {
            // Example: bounds (0,0,4,2) gives centre (2,1) and radii 2 and 1. Pixel (0,0) has its
            // centre at (0.5,0.5), so dx = -0.75 and dy = -0.5. The sum 0.5625 + 0.25 = 0.8125 is
            // at most 1, so the pixel is inside.
            double dx = (x + 0.5 - CenterX) / RadiusX;
            double dy = (y + 0.5 - CenterY) / RadiusY;
            return dx * dx + dy * dy <= 1.0;
        }
    }
    private sealed partial class EllipsePixelEnumerator : IEnumerable<Point>, IEnumerable, IEnumerator<Point>, IDisposable, IEnumerator {
        public Rectangle bounds;
        public bool filled;
        /// <summary>
        /// Set once in state 0. The outline test also calls it for neighbours outside bounds, and
        /// Contains accepts any integers. As a result, inside pixels on the edge of bounds always
        /// count as outline.
        /// </summary>
        private Func<int, int, bool> isInside;
        /// <summary>
        /// row and column keep their values between calls, so MoveNext resumes at the pixel after
        /// the one it last yielded.
        /// </summary>
        private int row;
        private int column;
        private int state;
        private Point current;
        private int initialThreadId;
        Point IEnumerator<Point>.Current => current;
        object IEnumerator.Current => current;
        void IEnumerator.Reset() {
            throw new NotSupportedException();
        }
        void IDisposable.Dispose() {
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return ((IEnumerable<Point>)this).GetEnumerator();
        }
        IEnumerator<Point> IEnumerable<Point>.GetEnumerator() {
            if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId) {
                state = 0;
                return this;
            }
            return new EllipsePixelEnumerator(0) { bounds = bounds, filled = filled };
        }
        [DebuggerHidden]
        public EllipsePixelEnumerator(int initialState) {
            state = initialState;
            initialThreadId = Environment.CurrentManagedThreadId;
        }
        bool System.Collections.IEnumerator.MoveNext() {
            bool resuming;
            switch (state) {
            case 0:
                state = -1;
                EllipseShape shape = new EllipseShape();
                // For a width of 5 the radius is 2.5 and the centre falls at Left + 2.5, the
                // middle of pixel Left + 2. Even widths put the centre on a pixel boundary.
                shape.RadiusX = (double)bounds.Width / 2;
                shape.RadiusY = (double)bounds.Height / 2;
                shape.CenterX = (double)bounds.Left + shape.RadiusX;
                shape.CenterY = (double)bounds.Top + shape.RadiusY;
                isInside = shape.Contains;
                row = bounds.Top;
                // resuming tells the row loop not to reset column on its first pass, so a resumed
                // call continues in the same row.
                resuming = false;
                break;
            case 1:
                state = -1;
                column = column + 1;
                resuming = true;
                break;
            default:
                return false;
            }
            for (; row < bounds.Bottom; row = row + 1) {
                if (!resuming) {
                    column = bounds.Left;
                }
                resuming = false;
                for (; column < bounds.Right; column = column + 1) {
                    // A pixel is skipped when its centre is outside. In outline mode it is also
                    // skipped when all four of its edge neighbours are inside. What remains is
                    // every inside pixel that has at least one neighbour outside.
                    if (!isInside(column, row) || !filled && isInside(column - 1, row) && isInside(column + 1, row) && isInside(column, row - 1) && isInside(column, row + 1)) {
                        continue;
                    }
                    current = new Point(column, row);
                    // State 1 makes the next call move column forward by one and re-enter both
                    // loops at that point.
                    state = 1;
                    return true;
                }
            }
            return false;
        }
    }
    private sealed partial class LinePixelEnumerator : IEnumerable<Point>, IEnumerable, IEnumerator<Point>, IDisposable, IEnumerator {
        public Point start;
        public Point end;
        private int deltaX;
        private int deltaY;
        private int stepX;
        private int stepY;
        /// <summary>
        /// error is the shared error term of the line walk. It starts at deltaX + deltaY, and each
        /// step adjusts it to decide whether x, y or both advance.
        /// </summary>
        private int error;
        private int currentX;
        private int currentY;
        private int state;
        private Point current;
        private int initialThreadId;
        Point IEnumerator<Point>.Current => current;
        object IEnumerator.Current => current;
        void IEnumerator.Reset() {
            throw new NotSupportedException();
        }
        void IDisposable.Dispose() {
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return ((IEnumerable<Point>)this).GetEnumerator();
        }
        IEnumerator<Point> IEnumerable<Point>.GetEnumerator() {
            if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId) {
                state = 0;
                return this;
            }
            return new LinePixelEnumerator(0) { start = start, end = end };
        }
        [DebuggerHidden]
        public LinePixelEnumerator(int initialState) {
            state = initialState;
            initialThreadId = Environment.CurrentManagedThreadId;
        }
        bool System.Collections.IEnumerator.MoveNext() {
            switch (state) {
            case 1:
                state = -1;
                // The end test runs before stepping, so the end pixel itself is yielded. When
                // start equals end, the sequence has exactly one point.
                if (currentX == end.X && currentY == end.Y) {
                    return false;
                }
                // Example from (0,0) to (3,1): deltaX = 3, deltaY = -1, error = 2. The steps yield
                // (0,0), then (1,0) with error 1, then (2,1) with error 3, then (3,1) with error
                // 2, and then the sequence stops.
                int num = 2 * error;
                if (num >= deltaY) {
                    error += deltaY;
                    currentX += stepX;
                }
                if (num <= deltaX) {
                    error += deltaX;
                    currentY += stepY;
                }
                break;
            case 0:
                state = -1;
                deltaX = Math.Abs(end.X - start.X);
                stepX = ((start.X < end.X) ? 1 : (-1));
                // deltaY is stored as a negative number so that a single error value can balance
                // both axes. Because stepX and stepY carry the sign, the line can run in any
                // direction.
                deltaY = -Math.Abs(end.Y - start.Y);
                stepY = ((start.Y < end.Y) ? 1 : (-1));
                error = deltaX + deltaY;
                currentX = start.X;
                currentY = start.Y;
                break;
            default:
                return false;
            }
            current = new Point(currentX, currentY);
            state = 1;
            return true;
        }
    }
    private sealed partial class BorderPixelEnumerator : IEnumerable<Point>, IEnumerable, IEnumerator<Point>, IDisposable, IEnumerator {
        public Rectangle bounds;
        public bool filled;
        private int row;
        private int column;
        private int state;
        private Point current;
        private int initialThreadId;
        Point IEnumerator<Point>.Current => current;
        object IEnumerator.Current => current;
        void IEnumerator.Reset() {
            throw new NotSupportedException();
        }
        void IDisposable.Dispose() {
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return ((IEnumerable<Point>)this).GetEnumerator();
        }
        IEnumerator<Point> IEnumerable<Point>.GetEnumerator() {
            if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId) {
                state = 0;
                return this;
            }
            return new BorderPixelEnumerator(0) { bounds = bounds, filled = filled };
        }
        [DebuggerHidden]
        public BorderPixelEnumerator(int initialState) {
            state = initialState;
            initialThreadId = Environment.CurrentManagedThreadId;
        }
        bool System.Collections.IEnumerator.MoveNext() {
            bool resuming;
            switch (state) {
            case 0:
                state = -1;
                row = bounds.Top;
                resuming = false;
                break;
            case 1:
                state = -1;
                // Moving one column past the last yielded pixel, together with resuming, keeps the
                // row loop from resetting column to bounds.Left.
                column++;
                resuming = true;
                break;
            default:
                return false;
            }
            for (; row < bounds.Bottom; row++) {
                if (!resuming) {
                    column = bounds.Left;
                }
                resuming = false;
                for (; column < bounds.Right; column++) {
                    // When not filled, a pixel is kept only if it lies on the top or bottom row or
                    // on the left or right column of bounds. A 3 by 3 frame gives 8 pixels and
                    // skips the centre. A rectangle one pixel wide or high gives all of its
                    // pixels.
                    if (!filled && row != bounds.Top && row != bounds.Bottom - 1 && column != bounds.Left && column != bounds.Right - 1) {
                        continue;
                    }
                    current = new Point(column, row);
                    state = 1;
                    return true;
                }
            }
            return false;
        }
    }
}
