/*
 * Holds one joint's translation, rotation and scale as a value type, and blends two such poses
 * field by field. The static constructor fills Identity before any other static member is used.
 * Each blend helper comes in two forms: one takes and returns copies, the other takes ref inputs
 * and writes an out result. Equality compares all three fields exactly, and GetHashCode is built
 * from the same fields. Read builds a pose from a ContentReader, so the content writer must use
 * the same field order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ExEngine.Animation
{
    /// <summary>
    /// Defines instantaneous position and rotation of a joint.
    /// </summary>
    public struct ExPose : IEquatable<ExPose>
    {
        /// <summary>
        /// Blended by every helper with Vector3.Lerp, or with Vector3.SmoothStep in the SmoothSlerp
        /// forms.
        /// </summary>
        public Vector3 Translation;
        /// <summary>
        /// The copying Lerp blends this with Quaternion.Lerp; every other helper uses
        /// Quaternion.Slerp.
        /// </summary>
        public Quaternion Rotation;
        public Vector3 Scale;

        #region Constuassss inits
        /// <summary>
        /// Identity needs explicit values because default(ExPose) has a zero scale and an all-zero
        /// quaternion, which is not the identity rotation.
        /// </summary>
        static ExPose()
        {
            Identity.Translation = Vector3.Zero;
            Identity.Rotation    = Quaternion.Identity;
            Identity.Scale       = Vector3.One;            
        }

        public static readonly ExPose Identity;
        #endregion Static constructor...
        #region Public Static methods
        /// <summary>
        /// An amount of 0 yields pose1's translation and scale and 1 yields pose2's. Rotation here
        /// goes through Quaternion.Lerp, not Slerp.
        /// </summary>
        public static ExPose Lerp(ExPose pose1, ExPose pose2, float amount)
        {
            ExPose result;
            Vector3.Lerp(ref pose1.Translation, ref pose2.Translation, amount, out result.Translation);
            Quaternion.Lerp(ref pose1.Rotation, ref pose2.Rotation, amount, out result.Rotation);
            Vector3.Lerp(ref pose1.Scale, ref pose2.Scale, amount, out result.Scale);
            return result;
        }


        /// <summary>
        /// Takes the poses by ref, so the structs are not copied. Unlike the copying Lerp, it
        /// blends rotation with Quaternion.Slerp, so its result matches Slerp(ref ...).
        /// </summary>
        public static void Lerp(ref ExPose pose1, ref ExPose pose2, float amount, out ExPose result)
        {
            Vector3.Lerp(ref pose1.Translation, ref pose2.Translation, amount, out result.Translation);
            Quaternion.Slerp(ref pose1.Rotation, ref pose2.Rotation, amount, out result.Rotation);
            Vector3.Lerp(ref pose1.Scale, ref pose2.Scale, amount, out result.Scale);
        }

        public static ExPose Slerp(ExPose pose1, ExPose pose2, float amount)
        {
            ExPose result;
            Vector3.Lerp(ref pose1.Translation, ref pose2.Translation, amount, out result.Translation);
            Quaternion.Slerp(ref pose1.Rotation, ref pose2.Rotation, amount, out result.Rotation);
            Vector3.Lerp(ref pose1.Scale, ref pose2.Scale, amount, out result.Scale);
            return result;
        }


        public static void Slerp(ref ExPose pose1, ref ExPose pose2, float amount, out ExPose result)
        {
            Vector3.Lerp(ref pose1.Translation, ref pose2.Translation, amount, out result.Translation);
            Quaternion.Slerp(ref pose1.Rotation, ref pose2.Rotation, amount, out result.Rotation);
            Vector3.Lerp(ref pose1.Scale, ref pose2.Scale, amount, out result.Scale);
        }

        /// <summary>
        /// Translation and scale follow an eased SmoothStep curve, while rotation takes the raw
        /// amount. At amount 0.25, translation is 3·0.0625 − 2·0.015625 = 15.625% of the way, while
        /// rotation is 25%.
        /// </summary>
        public static ExPose SmoothSlerp(ExPose pose1, ExPose pose2, float amount)
        {
            ExPose result;
            Vector3.SmoothStep(ref pose1.Translation, ref pose2.Translation, amount, out result.Translation);
            Quaternion.Slerp(ref pose1.Rotation, ref pose2.Rotation, amount, out result.Rotation);
            Vector3.SmoothStep(ref pose1.Scale, ref pose2.Scale, amount, out result.Scale);
            return result;
        }


        public static void SmoothSlerp(ref ExPose pose1, ref ExPose pose2, float amount, out ExPose result)
        {
            Vector3.SmoothStep(ref pose1.Translation, ref pose2.Translation, amount, out result.Translation);
            Quaternion.Slerp(ref pose1.Rotation, ref pose2.Rotation, amount, out result.Rotation);
            Vector3.SmoothStep(ref pose1.Scale, ref pose2.Scale, amount, out result.Scale);
        }

        #endregion
        #region override object
        /// <summary>
        /// Sums the three component hashes, so poses that are equal under Equals always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Translation.GetHashCode() + Rotation.GetHashCode()+Scale.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{{Translation:{0}\n Rotation:{1}\n Scale:{2}\n}}",
                Translation.ToString(), Rotation.ToString(), Scale.ToString());
        }
        #endregion
        #region Implementation of IEquatable
        /// <summary>
        /// Compares floats exactly with no tolerance, so two poses that differ only by rounding
        /// after interpolation are unequal.
        /// </summary>
        public bool Equals(ExPose other)
        {
            return (this.Translation == other.Translation) && (this.Rotation == other.Rotation)
                && (this.Scale == other.Scale);
        }

        public override bool Equals(object obj)
        {
            bool result = false;
            // A null or non-ExPose argument fails the type test and leaves the result false.
            if (obj is ExPose)
                result = Equals((ExPose)obj);
            return result;
        }

        #endregion
        #region Public Static Operators
        public static bool operator ==(ExPose pose1, ExPose pose2)
        {
            return (pose1.Translation == pose2.Translation) && (pose1.Rotation == pose2.Rotation) && (pose1.Scale == pose2.Scale);
        }

        public static bool operator !=(ExPose pose1, ExPose pose2)
        {
            // Written as the OR of the component inequalities, so it is the exact negation of ==.
            return (pose1.Translation != pose2.Translation) || (pose1.Rotation != pose2.Rotation) || (pose1.Scale != pose2.Scale);
        }
        #endregion
        #region Public Static Method
        public static ExPose Read(ContentReader input)
        {
            ExPose pose;

            // Reads translation, rotation and scale in that order. Content written in another
            // order would be read into the wrong fields.
            pose.Translation = input.ReadVector3();
            pose.Rotation = input.ReadQuaternion();
            pose.Scale = input.ReadVector3();

            return pose;
        }
        #endregion        
    }
}
