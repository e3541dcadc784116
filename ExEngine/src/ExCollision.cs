using System;
using Microsoft.Xna.Framework;
using ExEngine.Helper;

namespace ExEngine
{
    /// <summary>
    /// Provide collision detection tools.
    /// </summary>
    public class ExCollision
    {
        /// <summary>
        /// Placeholder plane built once at load; it is never read by the methods shown.
        /// </summary>
        static ExColPlane dummyPlane = new ExColPlane("dummyPlane", Vector3.Zero, Vector3.Zero);
        /// <summary>
        /// Shared scratch buffer for quadratic roots, so these static methods are not reentrant
        /// across threads.
        /// </summary>
        static float[] T = new float[2];
        /// <summary>
        /// Z is treated as world up; slope normals are rotated about this axis.
        /// </summary>
        static Vector3 upVector = Vector3.UnitZ;

        /// <summary>
        /// Swept sphere against sphere. On a hit, info.Interval holds the normalized time of
        /// contact within the frame and info.Normal points from sphere2 toward sphere1.
        /// </summary>
        public static bool Intersect(ExColSphere sphere1, ExColSphere sphere2, ref ExColInfo info)
        {
            float t = 0.0f;
            Vector3 sphere1PrevPos = sphere1.PrevOriginInWorldSpace;
            Vector3 sphere1Pos = sphere1.OriginInWorldSpace;
            float sphere1Radius = sphere1.RadiusInWorldSpace;
            float sphere1T = sphere1.Time;
            Vector3 sphere2PrevPos = sphere2.PrevOriginInWorldSpace;
            Vector3 sphere2Pos = sphere2.OriginInWorldSpace;
            float sphere2Radius = sphere2.RadiusInWorldSpace;
            float sphere2T = sphere2.Time;
            bool isSphere1NotMoved = ExMathHelper.Equals(ref sphere1PrevPos, ref sphere1Pos);
            // Sphere2 counts as static when it has not moved, has used up its iterations, has
            // higher priority or has already finished its frame, so sphere1 alone takes the
            // response.
            bool isSphere2NotMoved = ExMathHelper.Equals(ref sphere2PrevPos, ref sphere2Pos) ||
                                     sphere2.Iteration >= ExTraverser.MaxIterations ||
                                     sphere2.Priority > sphere1.Priority || sphere2.Time >= 1.0f;

            if (!isSphere1NotMoved && !isSphere2NotMoved)
            {
                // A positive dot means the relative motion carries the spheres apart, so no
                // collision is reported.
                if (Vector3.Dot(sphere2PrevPos - sphere1PrevPos, sphere2Pos - sphere2PrevPos - (sphere1Pos - sphere1PrevPos)) > 0.0f)
                {
                    return false;
                }
            }

            ExColNode cn = sphere1.ColNode;
            // A NaN threshold turns embedded-overlap correction off; any other value caps how far
            // one step may push a sphere out.
            float cThreshold = ExSingleton<ExTraverser>.Instance.GetEmbeddedCorrectionThreshold(
                                   cn.GetFromId(info.FromSolidIndex));
            bool useCorrection = !Single.IsNaN(cThreshold);

            // Spheres that already overlap at a shared start time are resolved in place, not
            // swept.
            if (ExMathHelper.Equals(sphere1T, sphere2T) &&
                SphereIntersectSphere(sphere1PrevPos, sphere1Radius, sphere2PrevPos, sphere2Radius))
            {
                info.Normal = sphere1PrevPos - sphere2PrevPos;

                // Coincident centres give a zero vector, and normalizing it would produce NaN.
                if (!ExMathHelper.IsZero(info.Normal))
                {
                    info.Normal.Normalize();
                }

                if (useCorrection)
                {
                    info.Interval = sphere1T;

                    if (isSphere2NotMoved)
                    {
                        // Against a static sphere, sphere1 takes the full penetration depth,
                        // capped by the threshold.
                        float fixDist = Math.Min(sphere1Radius + sphere2Radius - Vector3.Distance(sphere1PrevPos, sphere2PrevPos), cThreshold);
                        sphere1.PrevOriginInWorldSpace += info.Normal * fixDist;
                    }
                    else
                    {
                        // When both move, sphere1 takes its share by radius. Example: radii 1 and
                        // 3 with overlap 0.8 give 1/4 * 0.8 = 0.2.
                        float fixDist = sphere1Radius / (sphere1Radius + sphere2Radius) *
                                        (sphere1Radius + sphere2Radius - Vector3.Distance(sphere1PrevPos, sphere2PrevPos));
                        float limitedFix = Math.Min(fixDist, cThreshold);
                        sphere1.PrevOriginInWorldSpace += info.Normal * limitedFix;
                    }
                }
                else
                {
                    // Only when sphereB is moving toward sphereA,
                    // we can check if the movement should be stopped.
                    //
                    // 1. sphereA is moving and sphereB is not moved.
                    // 2. Both sphereA and sphereB are moving and heads to the same direction.
                    if (!isSphere1NotMoved && !isSphere2NotMoved && Vector3.Dot(sphere1Pos - sphere1PrevPos, sphere2Pos - sphere2PrevPos) >= 0.0f)
                    {
                        return false;
                    }

                    // A moving sphere gets its interval pushed 0.4 past its start time.
                    info.Interval = isSphere1NotMoved ? sphere1T : (sphere1T + 0.4f);

                    /* Fix issues with collisions on slopes
                     */
                    float normalUpAngle = Vector3.Dot(Vector3.Normalize(info.Normal), Vector3.Normalize(sphere1Pos - sphere1PrevPos));
                    // A head-on hit (normal within about 25 degrees of the reversed motion)
                    // against an opposing mover has its normal turned 30 degrees about Z so the
                    // sphere slides aside and does not stall.
                    if (!isSphere1NotMoved && Vector3.Dot(sphere1Pos - sphere1PrevPos, sphere2Pos - sphere2PrevPos) < 0.0f && normalUpAngle <= -0.9f)
                    {
                        info.Normal = Vector3.TransformNormal(info.Normal, Matrix.CreateFromAxisAngle(upVector, MathHelper.ToRadians(30.0f)));
                        info.Normal.Normalize();
                    }
                }

                return true;
            }
            else
            {
                // Rebuilds the full-frame velocity from the part left after Time. Example: Time
                // 0.5 with 2 units still to go gives a velocity of 4. Only sphere1, which the
                // traverser tests while its Time is below 1, can be divided this way.
                Vector3 vSphere1 = (sphere1Pos - sphere1PrevPos) / (1.0f - sphere1T);
                // Position extrapolated back to t = 0, so both spheres share one timeline.
                Vector3 initSphere1 = sphere1PrevPos - vSphere1 * sphere1T;

                // A sphere2 that has finished its frame stands still at its previous position.
                Vector3 vSphere2 = sphere2T >= 1.0f ? Vector3.Zero : (sphere2Pos - sphere2PrevPos) / (1.0f - sphere2T);
                Vector3 initSphere2 = sphere2PrevPos - vSphere2 * sphere2T;

                Vector3 vSphere1subSphere2 = vSphere1 - vSphere2;
                Vector3 initSphere1subSphere2 = initSphere1 - initSphere2;

                float a = Vector3.Dot(vSphere1subSphere2, vSphere1subSphere2);
                float b = 2.0f * Vector3.Dot(vSphere1subSphere2, initSphere1subSphere2);
                // Solves |dp + dv*t|^2 = (r1 + r2)^2 for the first contact time.
                float c = Vector3.Dot(initSphere1subSphere2, initSphere1subSphere2) - (sphere1Radius + sphere2Radius) * (sphere1Radius + sphere2Radius);

                // No relative motion and no approach term means there is no time at which they
                // touch.
                if (ExMathHelper.IsZero(a) && ExMathHelper.IsZero(b))
                {
                    return false;
                }
                else if (ExMathHelper.SolveQuadraticEquation(a, b, c, ref T[0], ref T[1]))
                {
                    // Rounding keeps near-identical roots stable from frame to frame.
                    t = (float)Math.Round(T[0], ExTraverser.RoundingDigit);
                    float earlyT = Math.Min(sphere1T, sphere2T);

                    // A small tolerance below the earlier start time accepts contacts lost to
                    // rounding, and they are then clamped up to it.
                    if ((earlyT - 0.0004f <= t && t <= 1.0f))
                    {
                        if (t < earlyT)
                        {
                            t = earlyT;
                        }

                        Vector3 movedSphere1, movedSphere2;
                        Vector3.Lerp(ref sphere1PrevPos, ref sphere1Pos, t, out movedSphere1);
                        Vector3.Lerp(ref sphere2PrevPos, ref sphere2Pos, t, out movedSphere2);
                        info.Interval = t;
                        info.Normal = movedSphere1 - movedSphere2;
                        info.Normal.Normalize();

                        /* Fix issues with collisions on slopes
                         */
                        float normalUpAngle = Vector3.Dot(Vector3.Normalize(info.Normal), Vector3.Normalize(sphere1Pos - sphere1PrevPos));
                        if (!isSphere1NotMoved && Vector3.Dot(sphere1Pos - sphere1PrevPos, sphere2Pos - sphere2PrevPos) < 0.0f && normalUpAngle <= -0.9f)
                        {
                            info.Normal = Vector3.TransformNormal(info.Normal, Matrix.CreateFromAxisAngle(upVector, MathHelper.ToRadians(30.0f)));
                            info.Normal.Normalize();
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Swept sphere against an infinite plane. A hit never returns an Interval later than the
        /// one already in info.
        /// </summary>
        public static bool Intersect(ExColSphere sphere, ExColPlane plane, ref ExColInfo info)
        {
            // Signed gap between the sphere surface and the plane at the previous position; a
            // negative value means it is embedded.
            float dis1 = Vector3.Dot(sphere.PrevOriginInWorldSpace - plane.PointInWorldSpace,
                                     plane.NormalInWorldSpace) - sphere.RadiusInWorldSpace;
            // Movement along the normal; a positive value means it moves away from the plane.
            float dis2 = Vector3.Dot(sphere.OriginInWorldSpace - sphere.PrevOriginInWorldSpace,
                                     plane.NormalInWorldSpace);

            ExColNode cn = sphere.ColNode;
            float cThreshold = ExSingleton<ExTraverser>.Instance.GetEmbeddedCorrectionThreshold(
                                   cn.GetFromId(info.FromSolidIndex));

            if (!Single.IsNaN(cThreshold))
            {
                // Correction mode covers only spheres already embedded or moving away; every other
                // case falls through to the sweep.
                if (dis1 < -1e-07f || dis2 > 1e-07f)
                {
                    if (dis2 > 1e-07f)
                    {
                        return false;
                    }

                    // A centre behind the plane is taken as passed through, not as embedded.
                    if (dis1 < -sphere.RadiusInWorldSpace)
                    {
                        return false;
                    }

                    info.Normal = plane.NormalInWorldSpace;
                    ExMathHelper.Round(ref info.Normal, ExTraverser.RoundingDigit);

                    // A static sphere is placed straight onto the plane surface with interval 0.
                    if (ExMathHelper.Equals(sphere.OriginInWorldSpace, sphere.PrevOriginInWorldSpace))
                    {
                        info.Interval = 0.0f;
                        Vector3 q = sphere.OriginInWorldSpace - dis1 * info.Normal;
                        ExMathHelper.Round(ref q, ExTraverser.RoundingDigit);
                        sphere.PrevOriginInWorldSpace = q;
                        return true;
                    }

                    // Negative interval scaled by the step length; its magnitude is capped at the
                    // threshold below.
                    info.Interval = dis1 / Vector3.Distance(sphere.OriginInWorldSpace, sphere.PrevOriginInWorldSpace);

                    if (-info.Interval > cThreshold)
                    {
                        info.Interval = -cThreshold;
                    }

                    return true;
                }
            }

            // Motion parallel to the plane never reaches it.
            if (ExMathHelper.IsZero(dis2))
            {
                return false;
            }

            float t = -(dis1 / dis2);

            // Only hits that start at or after t = 0 and come sooner than the current best are
            // kept.
            if (t < -1e-06f || t > info.Interval)
            {
                return false;
            }

            info.Interval = t;
            info.Normal = plane.NormalInWorldSpace;
            ExMathHelper.Round(ref info.Normal, ExTraverser.RoundingDigit);

            return true;
        }

        /// <summary>
        /// Swept sphere against a one-sided wall segment given by two endpoints and a normal.
        /// </summary>
        public static bool Intersect(ExColSphere sphere, ExColPlaneSegment planeSegment, ref ExColInfo info)
        {
            float t = 0.0f;
            Vector3 normal = Vector3.Zero;
            float distance = 0.0f;

            // Local Variables
            // for sphere
            Vector3 prevSpherePos = sphere.PrevOriginInWorldSpace;
            Vector3 currSpherePos = sphere.OriginInWorldSpace;
            float radius = sphere.RadiusInWorldSpace;

            // for planeSegment
            Vector3 prevPSPos0 = planeSegment.PrevOriginInWorld;
            Vector3 prevPSPos1 = planeSegment.PrevDestinationInWorld;
            Vector3 currPSPos0 = planeSegment.OriginInWorldSpace;
            Vector3 currPSPos1 = planeSegment.DestinationInWorldSpace;
            Vector3 psNormal = planeSegment.NormalInWorldSpace;

            // Degenerated cases.
            // - PlaneSegment is degenerated.
            // - Timebase Collision.
            // - Static vs Static.
            if (ExMathHelper.Equals(currPSPos0, currPSPos1))
            {
                // Ignore degenerated plane segment.
                return false;
            }

            // The segment moves if either endpoint moved since the last frame.
            bool isPlaneSegmentMove = !ExMathHelper.Equals(ref prevPSPos0, ref currPSPos0) || !ExMathHelper.Equals(ref prevPSPos1, ref currPSPos1);

            // A static or higher-priority segment is tested at its current position as a fixed
            // obstacle.
            if (!isPlaneSegmentMove || planeSegment.Priority > sphere.Priority)
            {
                if (SphereIntersectPlaneSegment(prevSpherePos, radius, currPSPos0, currPSPos1, psNormal, ref distance, ref normal))
                {
                    ExColNode cn = sphere.ColNode;
                    float cThreshold = ExSingleton<ExTraverser>.Instance.GetEmbeddedCorrectionThreshold(
                                           cn.GetFromId(info.FromSolidIndex));
                    bool useCorrection = !Single.IsNaN(cThreshold);

                    info.Normal = normal;
                    info.Normal.Normalize();

                    if (useCorrection)
                    {
                        float fixDist = Math.Min(radius - distance, cThreshold);
                        sphere.PrevOriginInWorldSpace += info.Normal * fixDist;
                    }

                    info.Interval = sphere.Time;

                    return true;
                }
                else
                {
                    // Avoid the problem of using both normal and triggerFlag.
                    if (Vector3.Dot(currSpherePos - prevSpherePos, psNormal) > 0.0f)
                    {
                        return false;
                    }

                    if (MovingSphereIntersectPlaneSegment(prevSpherePos, currSpherePos, radius, currPSPos0, currPSPos1, psNormal, ref t, ref normal))
                    {
                        // A window of 0.05 around the frame accepts contacts at its edges; early
                        // ones are clamped to the sphere's start time.
                        if (sphere.Time - 0.05f <= t && t <= 1.0f + 0.05f)
                        {
                            t = t < sphere.Time ? sphere.Time : t;
                            info.Interval = t;
                            info.Normal = normal;
                            info.Normal.Normalize();

                            return true;
                        }
                    }

                    return false;
                }
            }
            else
            {
                // A moving segment is tested first at both previous positions.
                if (SphereIntersectPlaneSegment(prevSpherePos, radius, prevPSPos0, prevPSPos1, psNormal, ref distance, ref normal))
                {
                    info.Interval = sphere.Time;
                    info.Normal = normal;
                    info.Normal.Normalize();

                    return true;
                }
                else
                {
                    // Bisects the time range for the moment the sphere's signed distance to the
                    // moving plane drops inside the radius. Only endpoint 0 is used, so the
                    // segment is treated as an unbounded plane here.
                    float earlyT = Math.Max(sphere.Time, planeSegment.Time);
                    float upperT = 1.0f;
                    float lowerT = earlyT;

                    bool isIntersected = false;

                    Vector3 movedSpherePos;
                    Vector3 movedPSPos0;

                    psNormal.Normalize();

                    while (!ExMathHelper.Equals(lowerT, upperT) && lowerT < upperT)
                    {
                        float midT = (lowerT + upperT) / 2.0f;
                        Vector3.Lerp(ref prevSpherePos, ref currSpherePos, midT, out movedSpherePos);
                        Vector3.Lerp(ref prevPSPos0, ref currPSPos0, midT, out movedPSPos0);
                        distance = Vector3.Dot(movedSpherePos - movedPSPos0, psNormal);

                        if (-0.00029999999f <= distance && distance < radius)
                        {
                            t = midT;
                            isIntersected = true;
                        }

                        // Still outside the radius: the contact comes later; inside: earlier.
                        if (distance >= radius)
                        {
                            // The 0.0001 steps make the bounds cross, so the loop always ends.
                            lowerT = midT + 0.0001f;
                        }
                        else
                        {
                            upperT = midT - 0.0001f;
                        }
                    }

                    if (!isIntersected)
                    {
                        return false;
                    }

                    info.Interval = t;
                    info.Normal = psNormal;

                    return true;
                }
            }
        }

        public static bool Intersect(ExColPlane plane1, ExColPlane plane2, ref ExColInfo info)
        {
            return false;
        }

        public static bool Intersect(ExColPlane plane, ExColPlaneSegment lineSegment, ref ExColInfo info)
        {
            return false;
        }

        public static bool Intersect(ExColPlaneSegment planeSegment1, ExColPlaneSegment planeSegment2, ref ExColInfo info)
        {
            return false;
        }

        /// <summary>
        /// Strict overlap with a 0.0001 margin, so spheres that only touch do not count.
        /// </summary>
        static bool SphereIntersectSphere(Vector3 a0, float ar, Vector3 b0, float br)
        {
            // add 0.0001f epsilon.
            return Vector3.Distance(a0, b0) < ar + br - 0.0001f;
        }

        static bool MovingSphereIntersectMovingSphere(Vector3 a0, Vector3 a1, float ar, Vector3 b0, Vector3 b1, float br, ref float t)
        {
            Vector3 aab = (a1 - a0) - (b1 - b0);
            Vector3 a0sb0 = a0 - b0;
            float a0b0 = Vector3.Distance(a0, b0);

            float a = Vector3.Dot(aab, aab);
            float b = 2.0f * Vector3.Dot(aab, a0sb0);
            float c = a0b0 * a0b0 - (ar + br) * (ar + br);

            if (ExMathHelper.IsZero(a))
            {
                return false;
            }

            if (ExMathHelper.SolveQuadraticEquation(a, b, c, ref T[0], ref T[1]))
            {
                t = (float)Math.Round(T[0], ExTraverser.RoundingDigit);
                // add 0.0001f epsilon.
                if (t <= -0.0001f || t >= 1.0f + 0.0001f)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Static sphere against a segment. It returns either the plane normal or an edge-derived
        /// normal, and the distance to that surface.
        /// </summary>
        static bool SphereIntersectPlaneSegment(
            Vector3 s0, float r, Vector3 ps1, Vector3 ps2, Vector3 pn, ref float distance, ref Vector3 normal)
        {
            // Find the distance between the origin of the sphere
            // and the plane (using the dot product).
            Vector3 v = s0 - ps1;
            float planeDistance;
            Vector3.Dot(ref v, ref pn, out planeDistance);

            // If the distance is larger than the sphere radius, return.
            if (Math.Abs(planeDistance) >= r - 0.0001f)
            {
                return false;
            }

            // Otherwise, find the closest point: PointOnPlane
            // PointOnPlane = s0 - (distance * pn)
            Vector3 perpendicularPoint = s0 - (planeDistance * pn);

            // Find the line that goes along the plane segment
            // from which we are going to form a triangle.
            Vector3 psh = ps2 - ps1;
            float sqrDistPsh = psh.LengthSquared();

            // Move ps1 to the closest point, we will make another 
            // vector pointing CP.
            // CP = ps1 - PointOnPlane
            Vector3 CP = Vector3.Dot(perpendicularPoint - ps1, psh) /
                sqrDistPsh * psh;

            // Find the projection height,
            // the length of the CP vector projected onto the edge 
            // of the plane segment vector.
            // height = distance(CP, SH)
            float heightCPSH = Vector3.Dot(CP, psh) / sqrDistPsh;

            // The "normal" axis of the triangle defined by 
            // ps1, ps2, and PointOnPlane is just the cross
            // product of the vector we made from ps2 - ps1
            // with the normal of the plane, we will call this
            // vector SHA.
            Vector3 SHA = Vector3.Cross(psh, pn);

            // If the "height" or projection of the vector CP onto
            // the SH is greater than 0 but less than 1, the point 
            // where the sphere would collide is just the origin
            // of the sphere with the plane (perpendicularPoint)
            // if the distance is larger than the radius of
            // the sphere, then  it will be caught in the first 
            // condition in the if statement at the head of this
            // method. 
            if (heightCPSH < 0.0001f)
            {
                distance = ExMathHelper.DistancePointToLine(s0, ps1, SHA);

                if (distance < r - 0.0001f)
                {
                    // Find a vector pointing towards the CP,
                    // we will call SpherePS.
                    // Very important, make sure that it is
                    // normalized, don't just use:
                    // Normal = SpherePS;
                    // Normal = Normalize(Normal);
                    normal = Vector3.Cross(Vector3.Cross(SHA, s0 - ps1), SHA);
                    normal.Normalize();

                    // Since we might be checking points from
                    // both sides, make sure that the normal and 
                    // plane normal agree, otherwise return false.
                    if (Vector3.Dot(normal, pn) < 0.0f)
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }

            // The projection lies past ps2, so the edge line through ps2 is used.
            if (heightCPSH >= 0.9999f)
            {
                distance = ExMathHelper.DistancePointToLine(s0, ps2, SHA);

                if (distance < r - 0.0001f)
                {
                    normal = Vector3.Cross(Vector3.Cross(SHA, s0 - ps2), SHA);
                    normal.Normalize();

                    // Since we might be checking points from
                    // both sides, make sure that the normal and 
                    // plane normal agree, otherwise return false.
                    if (Vector3.Dot(normal, pn) < 0.0f)
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }

            // We have passed the 2 edge case tests, we can now return 
            // true, the normal of the plane normal (pn) and 
            // the distance away that we calculated from the 
            // closest point to the sphere center.
            distance = planeDistance;
            normal = pn;

            return true;
        }

        static bool MovingSphereIntersectMovingPlaneSegment(Vector3 s0, Vector3 s1, float r,
                                 Vector3 pp1, Vector3 ps1, Vector3 pp2, Vector3 ps2,
                                 Vector3 pn, ref float t, ref Vector3 normal)
        {
            return false;
        }

        /// <summary>
        /// Swept sphere against a static segment; t is the normalized contact time along s0 to s1.
        /// </summary>
        static bool MovingSphereIntersectPlaneSegment(Vector3 s0, Vector3 s1, float r,
                                 Vector3 ps1, Vector3 ps2,
                                 Vector3 pn, ref float t, ref Vector3 normal)
        {
            // Find the vector from the first to the second point of the
            // plane segment. 
            Vector3 psh = ps2 - ps1;

            // The "normal" axis of the triangle defined by 
            // ps1, ps2, and PointOnPlane is just the cross
            // product of the vector we formed previously (SH), with
            // the normal of the plane (PlaneNormal) which we will 
            // call SHA.
            Vector3 sha = Vector3.Cross(psh, pn);

            Vector3 movedSphere;

            // Get distance between plane and sphere (HCS).
            float distance;
            float diff = r - Vector3.Dot(s0 - ps1, pn);
            float vn = Vector3.Dot(s1 - s0, pn);

            // Motion parallel to the plane can only strike an end edge, so both edge lines are
            // tried in turn.
            if (ExMathHelper.IsZero(vn))
            {
                if (MovingSphereIntersectLine(s0, s1, r, ps1, sha, ref T))
                {
                    t = (float)Math.Round(T[0], ExTraverser.RoundingDigit);

                    // add 0.0001f epsilon.
                    if (t >= -0.0001f && t <= 1.0f + 0.0001f)
                    {
                        Vector3.Lerp(ref s0, ref s1, t, out movedSphere);
                        distance = ExMathHelper.DistancePointToLine(movedSphere, ps1, sha, out normal);
                        normal.Normalize();

                        return true;
                    }
                }

                if (MovingSphereIntersectLine(s0, s1, r, ps2, sha, ref T))
                {
                    t = (float)Math.Round(T[0], ExTraverser.RoundingDigit);

                    // add 0.0001f epsilon.
                    if (t >= -0.0001f && t <= 1.0f + 0.0001f)
                    {
                        Vector3.Lerp(ref s0, ref s1, t, out movedSphere);
                        distance = ExMathHelper.DistancePointToLine(movedSphere, ps2, sha, out normal);
                        normal.Normalize();
                        return true;
                    }
                }

                return false;
            }

            // Find the point where the plane intersects the sphere.
            t = diff / vn;
            t = (float)Math.Round(t, ExTraverser.RoundingDigit);

            Vector3.Lerp(ref s0, ref s1, t, out movedSphere);
            Vector3.Dot(ref movedSphere, ref pn, out distance);

            // Find the closest point (POP)
            Vector3 perpendicularPoint = movedSphere - distance * pn;

            // find the height or projection height of the vector CP that is projected
            // onto our edge vector from ps1 (SH)
            float heightCPSH = Vector3.Dot(perpendicularPoint - ps1, psh) / psh.LengthSquared();

            // If the projection this is less than about 0, 
            // we clearly don't collide with the triangle since it's
            // projection is out of bounds on the edge of the triangle,
            // so we just check our line against our sphere.
            // Difference between this and the degenerate check is 
            // that a line can intersect with the sphere on the outside
            // so long as it intersects the edges of the triangle.
            // That is why in MovingSphereIntersectLine we pass s0 and s1,
            // prevSpherePos and spherePosition, whereas above we only check
            // around the triangle itself with our sphere origin and a line
            // that is between the two first points on the triangle, a lot 
            // faster, with the exact same results.
            if (heightCPSH <= 0.0001f)
            {
                if (MovingSphereIntersectLine(s0, s1, r, ps1, sha, ref T))
                {
                    t = (float)Math.Round(T[0], ExTraverser.RoundingDigit);

                    // add 0.0001f epsilon.
                    if (t <= -0.0001f || t >= 1.0f + 0.0001f)
                    {
                        return false;
                    }

                    Vector3.Lerp(ref s0, ref s1, t, out movedSphere);
                    distance = ExMathHelper.DistancePointToLine(movedSphere, ps1, sha, out normal);
                    normal.Normalize();

                    return true;
                }
            }
            else if (heightCPSH >= 1.0001f)
            {
                if (MovingSphereIntersectLine(s0, s1, r, ps2, sha, ref T))
                {
                    t = (float)Math.Round(T[0], ExTraverser.RoundingDigit);

                    // add 0.0001f epsilon.
                    if (t < -0.0001f || t >= 1.0f + 0.0001f)
                    {
                        return false;
                    }

                    Vector3.Lerp(ref s0, ref s1, t, out movedSphere);
                    distance = ExMathHelper.DistancePointToLine(movedSphere, ps2, sha, out normal);
                    normal.Normalize();

                    return true;
                }
            }
            else
            {
                // Inside the segment span, the looser lower bound of -0.0004 accepts slightly late
                // contacts.
                if (t < -0.0004f || t > 1.0f + 0.0001f)
                {
                    return false;
                }

                normal = pn;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Swept sphere against an infinite line with direction ldir. Roots satisfy |(s0 + t*d -
        /// lpos) x ldir|^2 = r^2 * |ldir|^2.
        /// </summary>
        static bool MovingSphereIntersectLine(Vector3 s0, Vector3 s1, float r,
                                 Vector3 lpos, Vector3 ldir, ref float[] t)
        {
            Vector3 a = Vector3.Cross(s1 - s0, ldir);
            Vector3 b = Vector3.Cross(s0 - lpos, ldir);
            float aa = Vector3.Dot(a, a);
            float ab = 2.0f * Vector3.Dot(a, b);
            float bb = Vector3.Dot(b, b) - (r * r) * ldir.LengthSquared();

            // Motion parallel to the line keeps the distance fixed, so there is no single contact
            // time.
            if (ExMathHelper.IsZero(aa))
            {
                return false;
            }

            return ExMathHelper.SolveQuadraticEquation(aa, ab, bb, ref t[0], ref t[1]);
        }
    }
}
