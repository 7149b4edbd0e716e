using UnityEngine;

/// <summary>
/// Contains useful methods to compute common math operations. 
/// </summary>
public static class MathHelper
{
    public static Vector3 Vector3One = Vector3.one;
    public static Vector2 Vector2Zero = Vector2.zero;
    public static Vector3 Vector3Zero = Vector3.zero;
    public static Vector2 Vector2Up = Vector2.up;
    public static Vector3 Vector3Forward = Vector3.forward;

    /// <summary>
    /// Returns the point at the given distance from the transform position, along its forward direction flattened on the horizontal plane.
    /// </summary>
    public static Vector3 GetPointInFront(Transform transform, float distance)
    {
        Vector3 result = transform.forward;
        // The forward vector is flattened before normalizing, so the returned point keeps the
        // transform's height. A forward pointing straight up or down gives a zero direction and so
        // the position itself.
        result.y = 0f;
        result.Normalize();
        // Each component is written from the position after result.y is zeroed, so the y line adds
        // nothing.
        result.x = transform.position.x + result.x * distance;
        result.y = transform.position.y + result.y * distance;
        result.z = transform.position.z + result.z * distance;
        return result;
    }

    /// <summary>
    /// Transforms the Spherical coordinates into Cartesian coordinates.
    /// </summary>
    /// <param name="parallel">/!\/!\ must be in radian. If not, call Mathf.Deg2Rad * angle when passing this value.</param>
    /// <param name="meridian">/!\/!\ must be in radian. If not, call Mathf.Deg2Rad * angle when passing this value.</param>
    /// <param name="radius">The radius of the sphere. /!\ Use this to put the vector in the right reference location.</param>
    /// <returns></returns>
    public static Vector3 Spherical2Cartesian(float parallel, float meridian, float radius = 0.5f)
    {

        // The parallel acts as latitude, measured up from the XZ plane; the meridian turns around
        // Y starting from +X. Example: parallel 0 and meridian 0 give (radius, 0, 0).
        float horizontalDistance = radius * Mathf.Cos(parallel);
        return new Vector3(horizontalDistance * Mathf.Cos(meridian), radius * Mathf.Sin(parallel), horizontalDistance * Mathf.Sin(meridian));
    }

    public static Quaternion Direction2LocalRotation(Vector3 dir, Transform transform, float angle)
    {
        // The rotation axis is perpendicular to dir and the transform's up, expressed in local
        // space for a localRotation. If dir is parallel to up, the axis is zero.
        Vector3 cross = Vector3.Cross(dir, transform.up);
        return Quaternion.AngleAxis(angle, transform.InverseTransformDirection(cross));
    }

    /// <summary>
    /// Alternative to converting a 2 indices to a position in a convenient way in memory.
    /// Returns the index of a position in a big line.
    /// </summary>
    public static int CoordToIndex(int x, int y, int sizeX)
    {
        // Row-major layout. Example: x 2, y 3 and sizeX 10 give 32; x must be less than sizeX.
        return y * sizeX + x;
    }

    public static float WeightedAverage3Points(float wa, float wb, float wc, float a, float b, float c)
    {
        // Weights summing to zero make this a division by zero.
        return (wa * a + wb * b + wc * c) / (wa + wb + wc);
    }

    public static bool PlaneLineIntersection(Vector3 planePoint, Vector3 planeNormal, Vector3 linePoint, Vector3 lineVector, ref Vector3 intersection)
    {
        // A zero dot product means the line is parallel to the plane, so there is no single hit;
        // the exact comparison gives no tolerance.
        float denominator = Vector3.Dot(lineVector, planeNormal);
        if (denominator == 0f)
            return false;
        // The line parameter of the hit; intersection is left unchanged when false is returned.
        float coef = Vector3.Dot(planePoint - linePoint, planeNormal) / denominator;
        intersection = coef * lineVector + linePoint;
        return true;
    }

    /// <summary>
    /// Returns the index of the direction vector in a round table. When direction vector is a zero, -1 is returned.
    /// </summary>
    /// <param name="directionVector">From the point of view of the table.</param>
    /// <param name="directionAngleSize"></param>
    /// <param name="angleOffset">Affects the angle calulation result. </param>
    /// <param name="isReversed">Clockwise</param>
    public static int GetDirectionIndex(Vector2 directionVector, float directionAngleSize, float angleOffset, bool isReversed)
    {
        // Zero is sent back as -1 so the caller can tell no direction from sector 0.
        if (directionVector == Vector2Zero) return -1; //If an action is choosen right away
        // The angle is measured from up and floored into sectors. Example: with 90 degree sectors,
        // a vector pointing right is -90 unreversed, wrapped to 270, so index 3.
        return (int)(Get360Angle(Vector2Up, directionVector, angleOffset, isReversed) / directionAngleSize);
    }

    /// <summary>
    /// Rotates the given direction towards the direction of a given position. This is meant t be used with the y axis only (top-view).
    /// </summary>
    public static Quaternion RotateTowardTopDown(Vector3 fromPos, Vector3 toPos, Vector3 fromDir, float speed)
    {
        // Only yaw is used; heights are dropped. Identical XZ positions give a zero dir.
        toPos.y = 0f;
        fromPos.y = 0f;
        Vector3 dir = (toPos - fromPos).normalized;
        float angleFromTo = Vector3.Angle(fromDir, dir);
        float angleSpeedDelta = speed * Time.deltaTime;
        // The step is capped at the remaining angle, so the rotation stops at the target.
        if (angleSpeedDelta > angleFromTo) angleSpeedDelta = angleFromTo;
        return Quaternion.LookRotation(Vector3.RotateTowards(fromDir, dir, angleSpeedDelta * Mathf.Deg2Rad, 0f));
    }

    /// <summary>
    /// Computes the signed angle between two 2D vectors, adds the offset and wraps a negative result by adding 360.0f.
    /// </summary>
    public static float Get360Angle(Vector2 from, Vector2 to, float angleOffset = 0f, bool isReversed = false)
    {
        float result = Vector2.SignedAngle(from, to);
        result = isReversed ? -result : result;
        result += angleOffset;
        // Only one wrap is added, so an offset that pushes the angle past 360 or below -360 stays
        // out of the 0..360 range.
        if (result < 0f) result = 360f + result;
        return result;
    }

    /// <summary>
    /// Convert an angle in a normalized vector.
    /// </summary>
    /// <param name="angle">Must be in Deg.</param>
    public static Vector2 EuleurAngle2Direction(float angle)
    {
        // Zero degrees gives up (0, 1), and angles grow clockwise: 90 gives (1, 0).
        float radians = Mathf.Deg2Rad * angle;
        return new Vector2(Mathf.Sin(radians), Mathf.Cos(radians));
    }

    public static Vector3 EuleurAngle2DirectionV3(float angle)
    {
        float radians = Mathf.Deg2Rad * angle;
        return new Vector3(Mathf.Sin(radians), 0f, Mathf.Cos(radians));
    }

    /// <summary>
    /// Returns a transformed Vector in local space. Only work on object that is facing the right forward axis (z axis).
    /// </summary>
    /// <param name="localDirection">Vector to transform, but you have to give in local space.</param>
    public static Vector3 GetDirectionFromLocalDirection(Vector3 forward, Vector3 localDirection)
    {
        // The result is normalized, so only the direction of localDirection is kept.
        Vector3 result = Quaternion.FromToRotation(Vector3Forward, forward) * localDirection;
        result.Normalize();
        return result;
    }

    /// <summary>
    /// Returns the cross point on the circle from a line that pass by 2 vectors. 
    /// It also returns how many location is crossed by the line in intersection 1 and 2.
    /// </summary>
    /// <param name="intersection1">out Vector where the first intersection location (second if there is only one intersection)</param>
    /// <param name="intersection2">out Vector where the second intersection location (if there is 2)</param>
    /// <param name="lineStart">Starting position of the line</param>
    /// <param name="lineEnd">Ending position of the line</param>
    /// <param name="circlePos">Center of the circle</param>
    /// <param name="circleRadius">Radius of the circle</param>
    /// <param name="isContinuous">Is this line continuous from both sides forward? If true, intersections outside the segment are also computed.</param>
    public static int LineCircleIntersection(ref Vector2 intersection1, ref Vector2 intersection2, Vector2 lineStart, Vector2 lineEnd, Vector2 circlePos, float circleRadius, bool isContinuous = false)
    {
        //http://mathworld.wolfram.com/Circle-LineIntersection.html
        lineEnd.x -= lineStart.x;
        lineEnd.y -= lineStart.y;
        circlePos.x = lineStart.x - circlePos.x;
        circlePos.y = lineStart.y - circlePos.y;
        float a = Vector2.Dot(lineEnd, lineEnd);
        float b = 2f * Vector2.Dot(circlePos, lineEnd);
        float c = Vector2.Dot(circlePos, circlePos) - circleRadius * circleRadius;
        float d = b * b - 4f * a * c;
        if (d < 0f) return 0; //This line never cross the circle
        d = Mathf.Sqrt(d);
        // x1 is never greater than x2, so x1 is where the line enters the circle and x2 where it
        // leaves.
        float x1 = (-b - d) / (2 * a);
        float x2 = (-b + d) / (2 * a);
        if (x1 >= 0f && x1 <= 1f) //Collision if start from outside going in
        {
            // x2 is never below x1 here, so only its upper bound needs checking.
            if (x2 <= 1f) //If x2 is within range, this means we computed twice a valid intersection
            {
                intersection2.x = lineStart.x + x2 * lineEnd.x;
                intersection2.y = lineStart.y + x2 * lineEnd.y;
                intersection1.x = lineStart.x + x1 * lineEnd.x;
                intersection1.y = lineStart.y + x1 * lineEnd.y;
                return 2;
            }
            else
            {
                intersection1.x = lineStart.x + x1 * lineEnd.x;
                intersection1.y = lineStart.y + x1 * lineEnd.y;
                return 1;
            }
        }
        else
        {
            // Here x1 is outside 0..1, so a single hit at x2 means the segment ends outside while
            // x1 is either before its start or after its end.
            if (x2 >= 0f && x2 <= 1f) //Collision only if we start within the circle (x1 has to be < 0f)
            {
                intersection1.x = lineStart.x + x2 * lineEnd.x;
                intersection1.y = lineStart.y + x2 * lineEnd.y;
                return 1;
            }
            //Only for a continuous line: collision if the line cross the circle without the line starting position or ending position
            else if (isContinuous && x1 < 0f && x2 > 1f)
            {
                intersection2.x = lineStart.x + x2 * lineEnd.x;
                intersection2.y = lineStart.y + x2 * lineEnd.y;
                intersection1.x = lineStart.x + x1 * lineEnd.x;
                intersection1.y = lineStart.y + x1 * lineEnd.y;
                return 2;
            }
        }
        return 0;
    }

    public static bool LineLineIntersection3D(out Vector3 intersection, Vector3 linePoint1,
                               Vector3 lineVec1, Vector3 linePoint2,
                               Vector3 lineVec2)
    {

        // Skew or parallel lines fail. The 0.0001 tolerances are absolute, so they depend on the
        // lengths of the vectors.
        Vector3 lineVec3 = linePoint2 - linePoint1;
        Vector3 crossVec1and2 = Vector3.Cross(lineVec1, lineVec2);
        Vector3 crossVec3and2 = Vector3.Cross(lineVec3, lineVec2);

        float planarFactor = Vector3.Dot(lineVec3, crossVec1and2);

        //is coplanar, and not parrallel
        if (Mathf.Abs(planarFactor) < 0.0001f && crossVec1and2.sqrMagnitude > 0.0001f)
        {
            // s is the parameter along line 1, so the hit point is linePoint1 + s * lineVec1.
            float s = Vector3.Dot(crossVec3and2, crossVec1and2) / crossVec1and2.sqrMagnitude;
            intersection = linePoint1 + (lineVec1 * s);
            return true;
        }
        else
        {
            intersection = Vector3.zero;
            return false;
        }
    }

    /// <summary>
    /// Returns true if the number is even. False if the number is odd. (just like ! % 2 == 0)
    /// </summary>
    public static bool IsEven(int number)
    {
        // In C# a negative odd number gives -1, which still compares unequal to 0, so negatives
        // are handled.
        return (number %2) == 0;
    }

    /// <summary>
    /// Check if two line segment intersect.
    /// </summary>
    /// <param name="intersection">Result where they intersect (the reference of the intersection point).</param>
    /// <param name="line1Point1">First point of the first line segment.</param>
    /// <param name="line1Point2">Second point of the first line segment.</param>
    /// <param name="line2Point1">First point of the second line segment.</param>
    /// <param name="line2Point2">Second point of the second line segment.</param>
    /// <returns></returns>
    public static bool LineLineIntersection(ref Vector2 intersection, Vector2 line1Point1, Vector2 line1Point2, Vector2 line2Point1, Vector2 line2Point2)
    {

        //https://stackoverflow.com/questions/4977491/determining-if-two-line-segments-intersect (useful too)

        float x1 = line1Point1.x;
        float x2 = line1Point2.x;
        float x3 = line2Point1.x;
        float x4 = line2Point2.x;
        float y1 = line1Point1.y;
        float y2 = line1Point2.y;
        float y3 = line2Point1.y;
        float y4 = line2Point2.y;

        float x1x2 = x1 - x2;
        float x3x4 = x3 - x4;
        float y1y2 = y1 - y2;
        float y3y4 = y3 - y4;

        // The determinant of the two directions; near zero means parallel or collinear, and that
        // returns false even for overlapping segments.
        float D = x1x2 * y3y4 - y1y2 * x3x4;

        if (Mathf.Abs(D) < 0.001f) return false; //The lines are parralel, they do not conflict.

        float detAB = x1 * y2 - y1 * x2;
        float detCD = x3 * y4 - y3 * x4;

        //We get values for Vector2
        x1 = (detAB * x3x4 - detCD * x1x2) / D;
        y1 = (detAB * y3y4 - detCD * y1y2) / D;

        intersection.x = x1;
        intersection.y = y1;

        //The first verification has an extra verification because we give it a tolerence of 0.1% in case of a projection
        if ((intersection - line1Point1).sqrMagnitude - 0.00001f > (line1Point2 - line1Point1).sqrMagnitude) return false;

        if ((intersection - line1Point2).sqrMagnitude - 0.00001f > (line1Point1 - line1Point2).sqrMagnitude) return false;

        if ((intersection - line2Point1).sqrMagnitude - 0.00001f > (line2Point2 - line2Point1).sqrMagnitude) return false;

        // This last test uses a tolerance of 0.001, wider than the other three.
        if ((intersection - line2Point2).sqrMagnitude - 0.001f > (line2Point1 - line2Point2).sqrMagnitude) return false;

        

        return true;
    }
}
