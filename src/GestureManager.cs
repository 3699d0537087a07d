/*
 * Rotated-rectangle geometry for items placed on a board. GetRotatedPoint turns an item's
 * unrotated top-left, size and rotation in degrees into its four rotated corners, and both
 * CheckObjectTap and CheckDesignLineOut start from those corners. CheckObjectTap classifies a
 * touch against the corner handle, the axis-aligned bounding box and the four triangles between
 * the rotated edges and that box, and returns an integer code. CheckDesignLineOut compares the
 * corners' bounding box with the board edges inset by margins and reports which sides are crossed.
 * GetAnchor0RotatePoint shifts a corner list so its first point lands on a given position, and the
 * methods are static with no shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class GestureManager
    {
        /// <summary>
        /// Returns the first matching code. It gives 6 for the handle square around the rotated
        /// bottom-right corner and 5 for a touch judged inside the item. It gives 1 to 4 for a
        /// touch on the item's side of the top-left, top-right, bottom-right or bottom-left edge
        /// triangle. Otherwise it gives 0, which includes touches in the empty corners of the
        /// bounding box.
        /// </summary>
        public static int CheckObjectTap(double itemX, double itemY, double itemWidth, double itemHeight, double itemRotation, Point touchPoint, double sizeEditImgScale)
        {
            List<Point> p = GetRotatedPoint(itemX, itemY, itemWidth, itemHeight, itemRotation);
            // p[2] is the rotated bottom-right corner, because GetRotatedPoint returns corners in
            // the order top-left, top-right, bottom-right, bottom-left.
            var rotationAnchor = p[2];
            int m = 3;
            // The handle square runs from 17 units before the corner to 13 units after it, times
            // sizeEditImgScale. With scale 2 and the corner at (100, 50), a touch with X in
            // 66..126 and Y in 16..76 hits it. This test runs first, so it wins even when the
            // touch is also inside the item.
            if (touchPoint.X >= rotationAnchor.X + (-14 - m) * sizeEditImgScale && touchPoint.X <= rotationAnchor.X + (10 + m) * sizeEditImgScale 
                && touchPoint.Y >= rotationAnchor.Y + (-14 - m) * sizeEditImgScale && touchPoint.Y <= rotationAnchor.Y + (10 + m) * sizeEditImgScale)
            {
                return 6;

            }
            // These bounds form the axis-aligned box around the rotated corners. The tests below
            // find the vertex on each bound (leftmost, topmost, rightmost, bottommost) by exact
            // equality, and LastOrDefault takes the later corner when two tie.
            double minX = p.Min(val => val.X);
            double maxX = p.Max(val => val.X);
            double minY = p.Min(val => val.Y);
            double maxY = p.Max(val => val.Y);

             // Exact multiples of 90 take this shortcut, because the rotated box then matches its
             // axis-aligned bounds, where the triangle tests below have corners that tie.
             if (itemRotation % 90 == 0)
            {
                if (touchPoint.X >= minX && touchPoint.X <= maxX && touchPoint.Y >= minY && touchPoint.Y <= maxY)
                {
                    return 5;
                }
            }

            //top
            if (touchPoint.X >= minX
                && touchPoint.X <= p.Where(val => val.Y.Equals(minY)).LastOrDefault().X
                && touchPoint.Y >= minY
                && touchPoint.Y <= p.Where(val => val.X.Equals(minX)).LastOrDefault().Y)
            {
                // Within the top-left part of the box, the edge from the leftmost vertex to the
                // topmost vertex is interpolated at the touch X. x1 and x2 are the distances to
                // the two vertices' X, so rvalY weights each vertex's Y by the distance to the
                // other vertex.
                double x1 = touchPoint.X - (minX);
                double x2 = (p.Where(val => val.Y.Equals(minY)).LastOrDefault().X) - (touchPoint.X);
                double rvalY = ((x2 * (p.Where(val => val.X.Equals(minX)).LastOrDefault().Y)) + (x1 * minY)) / (x1 + x2);
                // A touch on or below that edge is on the item's side. Take a 100x100 item at (0,
                // 0) rotated 45: its leftmost vertex is (-20.71, 50) and its topmost is (50,
                // -20.71). Touch (20, 20) gives x1 40.71, x2 30 and rvalY about 9.29, so it
                // returns 1. Touch (0, 0) gives rvalY about 29.29, so it returns 0.
                if (rvalY <= touchPoint.Y)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }

            }
            //right
            if (touchPoint.X > (p.Where(val => val.Y.Equals(minY)).LastOrDefault().X)
                && touchPoint.X <= maxX
                && touchPoint.Y >= minY
                && touchPoint.Y <= (p.Where(val => val.X.Equals(maxX)).LastOrDefault().Y))
            {
                // The right part spans from the topmost vertex's X to maxX. The Y <= minY filter
                // only matches corners at minY, so x1 is measured from that same topmost vertex.
                double x1 = touchPoint.X - (p.Where(val => val.Y <= minY).LastOrDefault().X);
                double x2 = (maxX - touchPoint.X);
                // This interpolates the top-to-right edge at the touch X, and a touch on or below
                // it returns 2.
                double rvalY = ((x2 * minY) + (x1 * (p.Where(val => val.X.Equals(maxX)).LastOrDefault().Y))) / (x1 + x2);
                if (rvalY <= touchPoint.Y)
                {
                    return 2;
                }
                else
                {
                    return 0;
                }

            }
            //bottom
            if (touchPoint.X > (p.Where(val => val.Y.Equals(maxY)).LastOrDefault().X)
                && touchPoint.X <= maxX
                && touchPoint.Y >= (p.Where(val => val.X.Equals(maxX)).LastOrDefault().Y)
                && touchPoint.Y <= maxY
                )
            {
                // The bottom part spans from the bottommost vertex's X to maxX, below the
                // rightmost vertex. rvalY is the right-to-bottom edge at the touch X and equals
                // maxY when x1 is 0.
                double x1 = touchPoint.X - (p.Where(val => val.Y.Equals(maxY)).LastOrDefault().X);
                double x2 = (maxX - touchPoint.X);
                double rvalY = ((x2 * (maxY)) + (x1 * (p.Where(val => val.X.Equals(maxX)).LastOrDefault().Y))) / (x1 + x2);
                // Here the item lies above the edge, so the comparison flips to >=.
                if (rvalY >= touchPoint.Y)
                {
                    return 3;
                }
                else
                {
                    return 0;
                }
            }
            //left
            if (touchPoint.X >= minX
                && touchPoint.X <= (p.Where(val => val.Y.Equals(maxY)).LastOrDefault().X)
                && touchPoint.Y >= (p.Where(val => val.X.Equals(minX)).LastOrDefault().Y)
                && touchPoint.Y <= maxY
                ) {
                // The left part runs from minX to the bottommost vertex's X, below the leftmost
                // vertex, and interpolates the left-to-bottom edge. A touch on or above that edge
                // returns 4.
                double x1 = touchPoint.X - (minX);
                double x2 = (p.Where(val => val.Y.Equals(maxY)).LastOrDefault().X) - (touchPoint.X);
                double rvalY = ((x2 * (p.Where(val => val.X.Equals(minX)).LastOrDefault().Y)) + (x1 * maxY)) / (x1 + x2);
                if (rvalY >= touchPoint.Y)
                {
                    return 4;
                }
                else
                {
                    return 0;
                }

            }


            //Inside
            if (touchPoint.X >= (p.Where(val => val.Y.Equals(maxY)).LastOrDefault().X)
                 && touchPoint.X <= (p.Where(val => val.Y.Equals(minY)).LastOrDefault().X)
                 && touchPoint.Y >= (p.Where(val => val.X.Equals(minX)).LastOrDefault().Y)
                 && touchPoint.Y <= (p.Where(val => val.X.Equals(maxX)).LastOrDefault().Y)
                 )
            {
                // What remains between the four triangles is a central rectangle bounded by the
                // topmost and bottommost X and the leftmost and rightmost Y. This test covers the
                // orientation where the bottommost vertex lies left of the topmost.
                return 5;
            }

            // This covers the same central rectangle for the mirrored orientation, where the
            // topmost vertex lies left of the bottommost and the rightmost lies above the
            // leftmost.
            if (touchPoint.X >= (p.Where(val => val.Y.Equals(minY)).LastOrDefault().X)
                 && touchPoint.X <= (p.Where(val => val.Y.Equals(maxY)).LastOrDefault().X)
                 && touchPoint.Y >= (p.Where(val => val.X.Equals(maxX)).LastOrDefault().Y)
                 && touchPoint.Y <= (p.Where(val => val.X.Equals(minX)).LastOrDefault().Y)
                 )
            {
                return 5;
            }
            // Reached when the touch is outside the bounding box and no earlier region matched.
            return 0;
        }

        /// <summary>
        /// Treats (x, y) as the unrotated top-left and rotates the four corners of a
        /// width-by-height box about its centre by rotation degrees, using (x cos - y sin, x sin +
        /// y cos). It then shifts them by (x + width/2, y + height/2). The arithmetic between the
        /// trigonometry and the returned doubles runs in decimal, and new Decimal throws
        /// OverflowException for NaN or out-of-range input. Example: x 0, y 0, a 100 by 50 box and
        /// rotation 0 return (0,0), (100,0), (100,50), (0,50).
        /// </summary>
        public static List<Point> GetRotatedPoint(double x, double y, double width, double height, double rotation)
        {
            //Android of Math is slightly different
            Decimal sin = new Decimal(Math.Sin(rotation * (Math.PI / 180)));
            Decimal cos = new Decimal(Math.Cos(rotation * (Math.PI / 180)));
            Decimal halfWidth = new Decimal(width / 2);
            Decimal halfHeight = new Decimal(height / 2);
            Point topLeft = new Point((double)(0 - halfWidth), (double)(0 - halfHeight));
            Point topRight = new Point((double)halfWidth, (double)(0 - halfHeight));
            Point bottomRight = new Point((double)halfWidth, (double)halfHeight);
            Point bottomLeft = new Point((double)(0 - halfWidth), (double)halfHeight);

            // topLeft.X is -width/2, so offsetX equals x + width/2, the centre X the corners were
            // rotated about. offsetY works the same way with height.
            Decimal offsetX = new Decimal(x) - new Decimal(topLeft.X);
            Decimal offsetY = new Decimal(y) - new Decimal(topLeft.Y);

            Decimal allPointOriginalPointX1 = new Decimal(topLeft.X);
            Decimal allPointOriginalPointX2 = new Decimal(topRight.X);
            Decimal allPointOriginalPointX3 = new Decimal(bottomRight.X);
            Decimal allPointOriginalPointX4 = new Decimal(bottomLeft.X);
            Decimal allPointOriginalPointY1 = new Decimal(topLeft.Y);
            Decimal allPointOriginalPointY2 = new Decimal(topRight.Y);
            Decimal allPointOriginalPointY3 = new Decimal(bottomRight.Y);
            Decimal allPointOriginalPointY4 = new Decimal(bottomLeft.Y);

            // In screen coordinates with Y growing downward, rotation 90 sends the top-left corner
            // (-50, -25) of a 100x50 box to (25, -50) before the shift.
            Point rotatedPointLeftTop = new Point((double)(allPointOriginalPointX1 * cos - allPointOriginalPointY1 * sin), (double)(allPointOriginalPointX1 * sin + allPointOriginalPointY1 * cos));
            Point rotatedPointRightTop = new Point((double)(allPointOriginalPointX2 * cos - allPointOriginalPointY2 * sin), (double)(allPointOriginalPointX2 * sin + allPointOriginalPointY2 * cos));
            Point rotatedPointRightBottom = new Point((double)(allPointOriginalPointX3 * cos - allPointOriginalPointY3 * sin), (double)(allPointOriginalPointX3 * sin + allPointOriginalPointY3 * cos));
            Point rotatedPointLeftBottom = new Point((double)(allPointOriginalPointX4 * cos - allPointOriginalPointY4 * sin), (double)(allPointOriginalPointX4 * sin + allPointOriginalPointY4 * cos));

            Point shiftedLeftTop = new Point((double)(new Decimal(rotatedPointLeftTop.X) + offsetX), (double)(new Decimal(rotatedPointLeftTop.Y) + offsetY));
            Point shiftedRightTop = new Point((double)(new Decimal(rotatedPointRightTop.X) + offsetX), (double)(new Decimal(rotatedPointRightTop.Y) + offsetY));
            Point shiftedRightBottom = new Point((double)(new Decimal(rotatedPointRightBottom.X) + offsetX), (double)(new Decimal(rotatedPointRightBottom.Y) + offsetY));
            Point shiftedLeftBottom = new Point((double)(new Decimal(rotatedPointLeftBottom.X) + offsetX), (double)(new Decimal(rotatedPointLeftBottom.Y) + offsetY));

            // CheckObjectTap relies on this order when it reads index 2 as the handle corner.
            return new List<Point>() { shiftedLeftTop, shiftedRightTop, shiftedRightBottom, shiftedLeftBottom };



        }
        /// <summary>
        /// Moves the first four points by one shared amount, so that the first lands exactly on (x,
        /// y) and the others keep their offsets from it. For a first point (10, 20) and target (0,
        /// 0), every point moves by (-10, -20). It needs at least four points and drops any beyond
        /// the fourth; with fewer, the list indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public static List<Point> GetAnchor0RotatePoint(double x, double y, List<Point> anchorCenterRotationPoints)
        {

            var offX = anchorCenterRotationPoints[0].X - x;
            var offY = anchorCenterRotationPoints[0].Y - y;

            List<Point> rotatedAnchorCenterRotationPoints = new List<Point>();
            Point t1 = new Point();
            t1.X = anchorCenterRotationPoints[0].X - offX;
            t1.Y = anchorCenterRotationPoints[0].Y - offY;
            rotatedAnchorCenterRotationPoints.Add(t1);
            Point t2 = new Point();
            t2.X = anchorCenterRotationPoints[1].X - offX;
            t2.Y = anchorCenterRotationPoints[1].Y - offY;
            rotatedAnchorCenterRotationPoints.Add(t2);
            Point t3 = new Point();
            t3.X = anchorCenterRotationPoints[2].X - offX;
            t3.Y = anchorCenterRotationPoints[2].Y - offY;
            rotatedAnchorCenterRotationPoints.Add(t3);
            Point t4 = new Point();
            t4.X = anchorCenterRotationPoints[3].X - offX;
            t4.Y = anchorCenterRotationPoints[3].Y - offY;
            rotatedAnchorCenterRotationPoints.Add(t4);

            return rotatedAnchorCenterRotationPoints;
        }
        /// <summary>
        /// Compares the rotated item's bounding box with four limits. Left is boardMargin.Left plus
        /// the horizontal margin, and top is boardMargin.Top plus the vertical margin. Right is
        /// boardWidth minus the horizontal margin plus boardMargin.Left, and bottom is boardHeight
        /// minus the vertical margin plus boardMargin.Top. The comparisons are strict, so touching
        /// a limit counts as inside.
        /// </summary>
        public static int CheckDesignLineOut(double x, double y, double width, double height, double rotation
            , Thickness boardMargin, double boardWidth, double boardHeight)
        {
            List<Point> p = GetRotatedPoint(x, y, width, height, rotation);
            double minX = p.Min(val => val.X);
            double maxX = p.Max(val => val.X);
            double minY = p.Min(val => val.Y);
            double maxY = p.Max(val => val.Y);
            // Pairs are tested before single sides, so the first match decides: 5 for top-left, 6
            // for top-right, 7 for bottom-right, 8 for bottom-left, then 9 for left and right, and
            // 10 for top and bottom. An item crossing left, top and right returns 5, and so does
            // one crossing all four.
            if (minX < 0 + boardMargin.Left + MeishiSizeManager.BetweenCutAndDesignLineHorizontalMargin
                 && minY < 0 + boardMargin.Top + MeishiSizeManager.BetweenCutAndDesignLineVerticalMargin)
            {
                return 5;
            }
            if (minY < 0 + boardMargin.Top + MeishiSizeManager.BetweenCutAndDesignLineVerticalMargin
                && boardWidth - MeishiSizeManager.BetweenCutAndDesignLineHorizontalMargin + boardMargin.Left < maxX)
            {
                return 6;

            }
            if (boardWidth - MeishiSizeManager.BetweenCutAndDesignLineHorizontalMargin + boardMargin.Left < maxX
                && boardHeight - MeishiSizeManager.BetweenCutAndDesignLineVerticalMargin + boardMargin.Top < maxY)
            {
                return 7;

            }
            if (boardHeight - MeishiSizeManager.BetweenCutAndDesignLineVerticalMargin + boardMargin.Top < maxY
                && minX < 0 + boardMargin.Left + MeishiSizeManager.BetweenCutAndDesignLineHorizontalMargin)
            {
                return 8;

            }

            if (minX < 0 + boardMargin.Left + MeishiSizeManager.BetweenCutAndDesignLineHorizontalMargin
                && boardWidth - MeishiSizeManager.BetweenCutAndDesignLineHorizontalMargin + boardMargin.Left < maxX)
            {
                return 9;
            }
            if (minY < 0 + boardMargin.Top + MeishiSizeManager.BetweenCutAndDesignLineVerticalMargin
                && boardHeight - MeishiSizeManager.BetweenCutAndDesignLineVerticalMargin + boardMargin.Top < maxY)
            {
                return 10;

            }
            // Single sides come last: 1 for left, 2 for top, 3 for right, 4 for bottom.
            if (minX < 0 + boardMargin.Left + MeishiSizeManager.BetweenCutAndDesignLineHorizontalMargin)
            {
                return 1;
            }
            if (minY < 0 + boardMargin.Top + MeishiSizeManager.BetweenCutAndDesignLineVerticalMargin)
            {
                return 2;

            }
            if (boardWidth - MeishiSizeManager.BetweenCutAndDesignLineHorizontalMargin + boardMargin.Left < maxX)
            {
                return 3;

            }
            if (boardHeight - MeishiSizeManager.BetweenCutAndDesignLineVerticalMargin + boardMargin.Top < maxY)
            {
                return 4;

            }
            // 0 means the whole bounding box sits within all four limits.
            return 0;
        }
    }

}
