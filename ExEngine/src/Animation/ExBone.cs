/*
 * Holds one skeleton bone's index, name, bind pose and inverse bind-pose matrix as loaded from
 * compiled content. Read takes those four values from the stream in that fixed order and builds
 * the bone. Read never sets the parent link, so Parent stays null until code in the same assembly
 * assigns it through the internal setter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.Animation
{
    public class ExBone
    {
        #region Fields

        private readonly ushort index;

        private readonly string name;

        private ExBone parent;

        private readonly ExPose bindPose;

        private readonly Matrix inverseBindPoseTransform;

        #endregion Fields

        #region Properties

        public ushort Index
        {
            get { return index; }
        }

        public string Name
        {
            get { return name; }
        }

        public ExBone Parent
        {
            get { return parent; }
            internal set { parent = value; }
        }

        public ExPose BindPose
        {
            get { return bindPose; }
        }

        public Matrix InverseBindPoseTransform
        {
            get { return inverseBindPoseTransform; }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The ref parameters only avoid copying on the call; the Matrix is a struct, so the field
        /// keeps its own copy, and later changes to the caller's variable do not reach the bone.
        /// </summary>
        internal ExBone(ushort index, string name, ref ExPose bindPose, ref Matrix inverseBindPoseTransform)
        {
            this.index = index;
            this.name = name;
            this.bindPose = bindPose;
            this.inverseBindPoseTransform = inverseBindPoseTransform;
        }

        #endregion Constructor

        /// <summary>
        /// The reads must follow the order in which the content was written, because each value is
        /// taken straight from the stream position left by the one before.
        /// </summary>
        public static ExBone Read(ContentReader input)
        {
            ushort idx = input.ReadUInt16();
            string name = input.ReadString();
            ExPose bindPose = ExPose.Read(input);
            Matrix invBindPoseTrans = input.ReadMatrix();

            ExBone bone = new ExBone(idx, name, ref bindPose, ref invBindPoseTrans);
            return bone;
        }
    }
}
