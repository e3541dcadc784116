/*
 * Provides static steering helpers for models that turn only about Z in a top-down XY plane,
 * working in degrees from Atan2. GetHeadingError gives the signed angle from the model's world
 * Right axis to a direction. Steer uses that value to rotate by a time-scaled step and snaps onto
 * the target when it would overshoot. Correction maps a rotation onto four caller-supplied
 * direction rotations by interpolating within the quadrant, and VectorCorrection keeps those
 * interpolations from going the long way around 360.
 */
using Microsoft.Xna.Framework;
using ExEngine.SceneGraph;
using System;
using System.Collections.Generic;
namespace GarteRio
{
    public class ModelDirection
    {
        public static float GetHeadingError(ExNode model, Vector3 direction)
        {
            Vector3 startDirection = model.GetWorldTransform().Right;

            float startAngle = MathHelper.ToDegrees((float)Math.Atan2(startDirection.Y, startDirection.X));


            float endAngle = MathHelper.ToDegrees((float)Math.Atan2(direction.Y, direction.X));

            // The difference is wrapped into [-180, 180]. For example, a start of 170 and an end
            // of -170 give -340, which becomes 20, so the short turn is chosen.
            float dif = endAngle - startAngle;
            if (dif > 180)
            {
                dif -= 360;
            }
            else if (dif < -180)
            {
                dif += 360;
            }
            return dif;
        }
        public static void Steer(GameTime time, ExNode model, Vector3 direction, float speed)
        {
            // A zero speed means turn instantly.
            if (speed == 0.0f)
            {
                LookAtTarget(model, direction);
                return; 
            }

            float dirH = GetHeadingError(model, direction);

            if (dirH < 0)
            {
                model.AddLocalRotateZ(-speed * Config.SPEED_SCALE * (float)time.ElapsedGameTime.TotalSeconds);
                // If the step flips the error's sign, the turn went past the target, so the model
                // is snapped exactly onto the direction.
                if (GetHeadingError(model, direction) >= 0)
                {
                    LookAtTarget(model, direction);
                }
            }
            else
            {
                model.AddLocalRotateZ(speed * Config.SPEED_SCALE * (float)time.ElapsedGameTime.TotalSeconds);
                if (GetHeadingError(model, direction) < 0)
                {
                    LookAtTarget(model, direction);
                }
            }
        }

        public static void Move(GameTime time, ExNode model, Vector3 velocity)
        {
            
            Matrix m = model.GetLocalTransform();
            Vector3 pos = m.Translation + velocity * (float)time.ElapsedGameTime.TotalSeconds;

            // FOR TOP VIEW
            pos.Z = 0;

            model.SetLocalTranslate(pos);

        }
        public static void LookAtTarget(ExNode model, Vector3 direction)
        {
            // Replaces the whole rotation, so any X and Y rotation is reset to 0.
            model.SetLocalRotate(new Vector3(0.0f, 0.0f, MathHelper.ToDegrees((float)Math.Atan2(direction.Y, direction.X))));
        }

        public static void Correction(Quaternion rotate, ExNode model, List<Vector3> DIRECTIONS)
        {
            Vector3 direct = Vector3.Transform(Vector3.UnitX, rotate);

            float angle = MathHelper.ToDegrees((float)Math.Atan2(direct.Y, direct.X));

            // Atan2 yields (-180, 180]; adding 360 for negative Y maps this into [0, 360).
            if (direct.Y < 0)
            {
                angle += 360.0f;
            }

            // Catches a tiny negative angle whose sum with 360 rounds to 360, which would
            // otherwise give dis = 4 and index past the four directions.
            if (angle >= 360)
            {
                angle -= 360.0f;
            }

            // 0, 1, 2, 3
            int dis = (int)(angle / 90.0f);

            // DIRECTIONS needs at least four entries, one per quadrant start; the last quadrant
            // blends back into entry 0.
            Vector3 start = DIRECTIONS[dis];
            Vector3 end = DIRECTIONS[(dis + 1)%4];

            VectorCorrection(ref start, ref end);

            // T is the fraction through the quadrant. For example, angle 135 gives dis 1 and T
            // 0.5, halfway between DIRECTIONS[1] and DIRECTIONS[2].
            float T = (angle - 90 * dis) / 90.0f;

            model.SetLocalRotate(start * (1 - T) + end * T);
        }

        public static void VectorCorrection(ref Vector3 vec1, ref Vector3 vec2)
        {
            // For each component, a gap above 90 means the values straddle the wrap. Negative
            // values get 360 added: 170 and -170 become 170 and 190, so interpolation crosses 180
            // instead of sweeping through 0.
            if (Math.Abs(vec1.X - vec2.X) > 90)
            {
                vec1.X = vec1.X < 0 ? vec1.X + 360.0f : vec1.X;
                vec2.X = vec2.X < 0 ? vec2.X + 360.0f : vec2.X;
            }
            if (Math.Abs(vec1.Y - vec2.Y) > 90)
            {
                vec1.Y = vec1.Y < 0 ? vec1.Y + 360.0f : vec1.Y;
                vec2.Y = vec2.Y < 0 ? vec2.Y + 360.0f : vec2.Y;
            }
            if (Math.Abs(vec1.Z - vec2.Z) > 90)
            {
                vec1.Z = vec1.Z < 0 ? vec1.Z + 360.0f : vec1.Z;
                vec2.Z = vec2.Z < 0 ? vec2.Z + 360.0f : vec2.Z;
            }
        }   
    }
}
