/*
 * Provides tolerance-based geometry for axis-aligned boxes and intervals: grid snapping, point and
 * interval tests with a 0.0001 margin, and box overlap, containment and face adjacency. The box
 * tests rotate each size vector and halve it, then build their result from separate interval
 * checks on the three axes.
 */
using UnityEngine;

public static class MathDi
{
    const float EPSILON = 0.0001f;

    /// <summary>
    /// Snaps each component down to a multiple of the matching marking component: with a marking of
    /// 1, 2.7 gives 2 and -0.3 gives -1.
    /// </summary>
    public static Vector3 NormVector(Vector3 v, Vector3 marking)
    {
        return new Vector3((Mathf.Floor(v.x / marking.x)) * marking.x,
                        (Mathf.Floor(v.y / marking.y)) * marking.y,
                        (Mathf.Floor(v.z / marking.z)) * marking.z);
    }

    /// <summary>
    /// Strictly inside, with the margin shrinking the interval; expects a to be below b.
    /// </summary>
    public static bool isPointInLine(float point, float a, float b)
    {
        return a + EPSILON < point && point < b - EPSILON;
    }

    /// <summary>
    /// The same test, but the margin widens the interval, so the endpoints count as inside.
    /// </summary>
    public static bool isPointInLineOrBorder(float point, float a, float b)
    {
        return a - EPSILON < point && point < b + EPSILON;
    }

    public static void swap(ref float a, ref float b)
    {
        float c = a;
        a = b;
        b = c;
    }

    public static bool isLineCrossing(float a, float b, float c, float d)
    {
        if (b < a) swap(ref a, ref b);
        if (d < c) swap(ref c, ref d);
        // Tests the endpoints and midpoint of each interval against the other, so identical
        // intervals cross through their midpoints, while [0,1] and [1,2] only touch and do not
        // cross.
        return  isPointInLine(a, c, d) || isPointInLine(b, c, d) || isPointInLine((a + b) / 2, c, d) ||
                isPointInLine(c, a, b) || isPointInLine(d, a, b) || isPointInLine((c + d) / 2, a, b);
    }

    public static bool isLineInside(float a, float b, float c, float d)
    {
        if (b < a) swap(ref a, ref b);
        // True when [c,d] lies within [a,b] up to the margin; only a and b are reordered.
        return  isPointInLineOrBorder(c, a, b) && isPointInLineOrBorder(d, a, b);
    }

    public static bool isBoxesCrossing(Vector3 a_place, Vector3 a_size, Quaternion a_rotation, Vector3 b_place, Vector3 b_size, Quaternion b_rotation)
    {
        // Rotated sizes can have negative components, and isLineCrossing reorders the endpoints to
        // handle that.
        a_size = a_rotation * a_size / 2;
        b_size = b_rotation * b_size / 2;
        return  isLineCrossing(a_place.x - a_size.x, a_place.x + a_size.x, b_place.x - b_size.x, b_place.x + b_size.x) &&
                isLineCrossing(a_place.y - a_size.y, a_place.y + a_size.y, b_place.y - b_size.y, b_place.y + b_size.y) &&
                isLineCrossing(a_place.z - a_size.z, a_place.z + a_size.z, b_place.z - b_size.z, b_place.z + b_size.z);
    }

    /// <summary>
    /// True when box b lies within box a on every axis.
    /// </summary>
    public static bool isBoxInside(Vector3 a_place, Vector3 a_size, Quaternion a_rotation, Vector3 b_place, Vector3 b_size, Quaternion b_rotation)
    {
        a_size = a_rotation * a_size / 2;
        b_size = b_rotation * b_size / 2;
        return isLineInside(a_place.x - a_size.x, a_place.x + a_size.x, b_place.x - b_size.x, b_place.x + b_size.x) &&
            isLineInside(a_place.y - a_size.y, a_place.y + a_size.y, b_place.y - b_size.y, b_place.y + b_size.y) &&
            isLineInside(a_place.z - a_size.z, a_place.z + a_size.z, b_place.z - b_size.z, b_place.z + b_size.z);
    }

    public static bool isLineTouching(float a, float b, float c, float d)
    {
        if (b < a) swap(ref a, ref b);
        if (d < c) swap(ref c, ref d);
        return Mathf.Abs(b - c) < EPSILON || Mathf.Abs(a - d) < EPSILON;
    }

    public static bool hasCommonSide(Vector3 a_place, Vector3 a_size, Quaternion a_rotation, Vector3 b_place, Vector3 b_size, Quaternion b_rotation)
    {
        a_size = a_rotation * a_size / 2;
        b_size = b_rotation * b_size / 2;

        int cross = 0;
        cross += isLineCrossing(a_place.x - a_size.x, a_place.x + a_size.x, b_place.x - b_size.x, b_place.x + b_size.x) ? 1:0;
        cross += isLineCrossing(a_place.y - a_size.y, a_place.y + a_size.y, b_place.y - b_size.y, b_place.y + b_size.y) ? 1:0;
        cross += isLineCrossing(a_place.z - a_size.z, a_place.z + a_size.z, b_place.z - b_size.z, b_place.z + b_size.z)? 1:0;

        int touch = 0;
        touch += isLineTouching(a_place.x - a_size.x, a_place.x + a_size.x, b_place.x - b_size.x, b_place.x + b_size.x) ? 1 : 0;
        touch += isLineTouching(a_place.y - a_size.y, a_place.y + a_size.y, b_place.y - b_size.y, b_place.y + b_size.y) ? 1 : 0;
        touch += isLineTouching(a_place.z - a_size.z, a_place.z + a_size.z, b_place.z - b_size.z, b_place.z + b_size.z) ? 1 : 0;
        // Face-adjacent boxes overlap on two axes and meet on the third. Unit cubes at (0,0,0) and
        // (1,0,0) give cross 2 and touch 1, while cubes at (0,0,0) and (1,1,0), which share only
        // an edge, give cross 1 and touch 2.
        return cross == 2 && touch == 1;
    }

    public static bool Equals(float a, float b)
    {
        return Mathf.Abs(a - b) < EPSILON;
    }

    public static bool Equals(Vector3 a, Vector3 b)
    {
        return Equals(a.x, b.x) && Equals(a.y, b.y) && Equals(a.z, b.z);
    }

    internal static float Sqr(float p)
    {
        return p * p;
    }

    /// <summary>
    /// a and b must be the low and high corners; points on a face, or within the margin of it,
    /// count as outside.
    /// </summary>
    internal static bool isPointInBox (Vector3 point, Vector3 a, Vector3 b)
    {
        return isPointInLine (point.x, a.x, b.x) && isPointInLine (point.y, a.y, b.y) && isPointInLine (point.z, a.z, b.z);
    }
}
