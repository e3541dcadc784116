using System.Collections.Generic;
using System.Reflection;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.Helper;
using Microsoft.Xna.Framework;
using Xunit;

namespace GarteRio.Tests
{
    // The engine's geometry, collision and curves, computed with the XNA stand-in's math types.
    public class MathTests
    {
        private static void AssertNear(Vector3 expected, Vector3 actual, int precision = 3)
        {
            Assert.Equal(expected.X, actual.X, precision);
            Assert.Equal(expected.Y, actual.Y, precision);
            Assert.Equal(expected.Z, actual.Z, precision);
        }

        // A solid on its own collision node; the node's translation moves it.
        private static ExColNode Node(ExColSolid solid)
        {
            ExColNode node = new ExColNode(solid.Name);
            node.SetColSolid(solid);
            return node;
        }

        [Fact]
        public void SweptSphereStopsAtWallSegment()
        {
            ExColSphere sphere = new ExColSphere("ball", Vector3.Zero, 1f);
            ExColNode node = Node(sphere);
            node.AddFromID(1, null);
            // Reading the previous origin keeps it at the start before the node moves.
            Vector3 start = sphere.PrevOriginInWorldSpace;
            node.SetLocalTranslate(new Vector3(4f, 0f, 0f));
            ExColPlaneSegment wall = new ExColPlaneSegment("wall", new Vector3(3f, -1f, 0f), new Vector3(3f, 1f, 0f), -Vector3.UnitX);
            Node(wall);

            ExColInfo info = new ExColInfo();
            Assert.True(ExCollision.Intersect(sphere, wall, ref info));
            // Centre at x = 2 touches the wall at x = 3: half way along the move.
            Assert.Equal(0.5f, info.Interval, 4);
            AssertNear(-Vector3.UnitX, info.Normal);
        }

        // A still sphere past the wall's far end overlaps that end, and is pushed straight away from it.
        [Fact]
        public void SphereOverlappingPastTheWallsEndIsPushedAwayFromThatEnd()
        {
            ExColSphere sphere = new ExColSphere("ball", new Vector3(2.5f, 1.5f, 0f), 1f);
            Node(sphere).AddFromID(1, null);
            ExColPlaneSegment wall = new ExColPlaneSegment("wall", new Vector3(3f, -1f, 0f), new Vector3(3f, 1f, 0f), -Vector3.UnitX);
            Node(wall);

            ExColInfo info = new ExColInfo();
            Assert.True(ExCollision.Intersect(sphere, wall, ref info));
            AssertNear(Vector3.Normalize(new Vector3(-1f, 1f, 0f)), info.Normal);
        }

        [Fact]
        public void MovingWallMeetsAStillSphereAtFirstContact()
        {
            ExColSphere sphere = new ExColSphere("ball", Vector3.Zero, 1f);
            Node(sphere);
            ExColPlaneSegment wall = new ExColPlaneSegment("wall", new Vector3(3f, -1f, 0f), new Vector3(3f, 1f, 0f), -Vector3.UnitX);
            ExColNode node = Node(wall);
            // Reading the previous ends keeps them at the start before the node moves.
            Vector3 start = wall.PrevOriginInWorld + wall.PrevDestinationInWorld;
            node.SetLocalTranslate(new Vector3(-3f, 0f, 0f));

            ExColInfo info = new ExColInfo();
            Assert.True(ExCollision.Intersect(sphere, wall, ref info));
            // The wall, from x = 3 to x = 0, is 1 from the centre two thirds of the way.
            Assert.Equal(0.6667f, info.Interval, 3);
            AssertNear(-Vector3.UnitX, info.Normal);
        }

        [Fact]
        public void SweptSphereHitsStaticSphereAtFirstContact()
        {
            ExColSphere mover = new ExColSphere("mover", Vector3.Zero, 1f);
            ExColNode node = Node(mover);
            node.AddFromID(1, null);
            Vector3 start = mover.PrevOriginInWorldSpace;
            node.SetLocalTranslate(new Vector3(4f, 0f, 0f));
            ExColSphere still = new ExColSphere("still", new Vector3(3f, 0f, 0f), 1f);
            Node(still);

            ExColInfo info = new ExColInfo();
            Assert.True(ExCollision.Intersect(mover, still, ref info));
            // Centres 2 apart when the mover reaches x = 1, a quarter of its move.
            Assert.Equal(0.25f, info.Interval, 4);
            AssertNear(-Vector3.UnitX, info.Normal);

            // A sphere that has finished its frame (the traverser sets its Time to 1) stands still.
            typeof(ExColSolid).GetField("Time", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(still, 1f);
            info = new ExColInfo();
            Assert.True(ExCollision.Intersect(mover, still, ref info));
            Assert.Equal(0.25f, info.Interval, 4);
        }

        [Fact]
        public void RotationBetweenVectorsAndEulerAnglesRoundTrip()
        {
            Quaternion q = ExMathHelper.GetRotation(Vector3.UnitX, Vector3.UnitY);
            AssertNear(Vector3.UnitY, Vector3.Transform(Vector3.UnitX, q));

            Quaternion r = ExMathHelper.AddRotation(Quaternion.Identity, new Vector3(20f, 30f, 10f));
            AssertNear(new Vector3(20f, 30f, 10f), ExMathHelper.ToDegrees(ExMathHelper.ToEulerAngle(r)), 2);
        }

        [Fact]
        public void OrthographicCameraProjectsToDeviceCoordinates()
        {
            ExOrthographicCamera camera = new ExOrthographicCamera("cam", -10f, 10f, -5f, 5f, 0.1f, 100f);
            camera.SetLocalTranslate(new Vector3(0f, 0f, 20f));

            Vector2 pos = ExMathHelper.Convert3dTo2dPos(new Vector3(5f, 2.5f, 0f), camera);
            Assert.Equal(0.5f, pos.X, 4);
            Assert.Equal(0.5f, pos.Y, 4);
        }

        [Fact]
        public void CatmullRomSplinePassesThroughItsControlPoints()
        {
            List<Vector3> points = new List<Vector3> { Vector3.Zero, new Vector3(1f, 2f, 0f), new Vector3(3f, 2f, 1f), new Vector3(4f, 0f, 0f) };
            ExCatmullRomSpline spline = new ExCatmullRomSpline(points);

            for (int i = 1; i < points.Count - 1; i++)
            {
                float t = i / 3f;
                AssertNear(points[i], spline.GetPoint(t - 0.0001f), 2);
                AssertNear(points[i], spline.GetPoint(t + 0.0001f), 2);
            }
        }

        [Fact]
        public void HermiteCurveFollowsItsTangents()
        {
            // Equal tangents along a straight line give an evenly paced straight curve.
            ExHermiteCurve curve = new ExHermiteCurve();
            curve.AppendControlTangent(Vector3.Zero, new Vector3(2f, 0f, 0f));
            curve.AppendControlTangent(new Vector3(2f, 0f, 0f), new Vector3(2f, 0f, 0f));

            AssertNear(new Vector3(0.5f, 0f, 0f), curve.GetPoint(0.25f));
            Assert.Equal(2f, curve.CalculateLength(), 3);
        }
    }
}
