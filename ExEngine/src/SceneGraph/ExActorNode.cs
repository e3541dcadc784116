using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ExEngine.Animation;

namespace ExEngine.SceneGraph
{
    /// <summary>
    /// ExActorNode 클래스
    /// 스키닝 매쉬 정보, 본, 클립 등을 가지고, 애니메이션을 지원하는 액터 노드이다.
    /// </summary>
    public class ExActorNode : ExModelNode, ExIAnimation
    {
        #region Delegate for GetInterpolators
        /// <summary>
        /// Shared signature of the pose blend functions. A null delegate stands for
        /// ExInterpolationMode.None, and blending is then skipped.
        /// </summary>
        private delegate ExPose InterpolateDelegate(ExPose pose1, ExPose pose2, float amount);
        private static InterpolateDelegate Lerp = ExPose.Lerp;
        private static InterpolateDelegate Slerp = ExPose.Slerp;
        private static InterpolateDelegate SmoothSlerp = ExPose.SmoothSlerp;
        #endregion

        /// <summary>
        /// Zero elapsed time. Stop and Pose use it to rebuild the bone matrices without moving the
        /// clip time.
        /// </summary>
        private static GameTime ZeroGameTime = new GameTime();

        #region Fields
        // 스키닝 애니메이션을 위한 데이터
        private List<ExBone> skeletonBones;
        /// <summary>
        /// Shared by reference with every copy made through the copy constructor.
        /// </summary>
        private Dictionary<string, ExAnimationClip> animationClips;
        /// <summary>
        /// Both arrays are indexed by bone position in skeletonBones and have the same length.
        /// </summary>
        private ExPose[] localBonePoses;
        private Matrix[] skinnedBoneTransforms;

        // 본을 붙이기 위한 조인트 노드
        private ExJointNode[] jointNodes;

        // 어떤 애니메이션 클립이 플레이 되고 있는지 
        private ExAnimationClip currentAnimationClip;

        // 플레이 모드 (Forward, Reverse)
        private ExPlaybackMode playbackMode;

        // 끝났는지 혹은 플레이중인지의 여부
        private bool hasFinished;
        private bool isPlaying;

        // 루프 여부
        private bool loopEnabled = true;

        // 현재 시간과 속도 (프레임당)
        private TimeSpan time = TimeSpan.Zero;
        private float speed = 1.0f;

        // 보간 함수
        private ExInterpolationMode interpolationMode;
        /// <summary>
        /// Null when the mode is None. Sampling then returns the earlier keyframe's pose unblended.
        /// </summary>
        private InterpolateDelegate Interpolate;

        // crossFade를 위한 데이터들
        private bool crossFadeEnabled;
        private float crossFadeInterpolationAmount;
        private TimeSpan crossFadeTime = TimeSpan.Zero;
        private TimeSpan crossFadeElapsedTime = TimeSpan.Zero;
        private ExAnimationClip crossFadeAnimationClip;
        private ExInterpolationMode crossFadeInterpolationMode;
        /// <summary>
        /// Null when the fade mode is None. The fade then leaves the poses untouched until the
        /// target clip starts.
        /// </summary>
        private InterpolateDelegate CrossFadeInterpolate;
        #endregion

        #region Properties
        public List<ExBone> SkeletonBones
        {
            get { return this.skeletonBones; }
        }
        public Dictionary<string, ExAnimationClip> AnimationClips
        {
            get { return this.animationClips; }
        }
        public ExPose[] LocalBonePoses
        {
            get { return this.localBonePoses; }
        }
        public Matrix[] SkinnedBoneTransforms
        {
            get { return this.skinnedBoneTransforms; }
        }
        public ExJointNode[] JointNodes
        {
            get { return this.jointNodes; }
        }
        public ExAnimationClip CurrentAnimationClip
        {
            get { return this.currentAnimationClip; }
        }
        public ExPlaybackMode Playback
        {
            get { return this.playbackMode; }
            set { this.playbackMode = value; }
        }
        public bool HasFinished
        {
            get { return this.hasFinished; }
        }
        public bool IsPlaying
        {
            get { return this.isPlaying; }
        }
        public bool LoopEnabled
        {
            get { return this.loopEnabled; }
            set
            {
                this.loopEnabled = value;
                // Only the finished flag is cleared here. Update still needs isPlaying set,
                // through Play or Resume, before it advances again.
                if (this.hasFinished == true && this.loopEnabled == true)
                {
                    this.hasFinished = false;
                }
            }
        }
        public TimeSpan Time
        {
            get { return this.time; }
            set { this.time = value; }
        }
        public float Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }
        public ExInterpolationMode Interpolation
        {
            get
            {
                return this.interpolationMode;
            }
            set
            {
                this.interpolationMode = value;
                // Assign through this property rather than the field so the delegate always
                // matches the mode.
                this.Interpolate = GetInterpolator(this.interpolationMode);
            }
        }
        public bool CrossFadeEnabled
        {
            get { return this.crossFadeEnabled; }
            set { this.crossFadeEnabled = value; }
        }
        public float CrossFadeInterpolationAmount
        {
            get { return this.crossFadeInterpolationAmount; }
            set { this.crossFadeInterpolationAmount = value; }
        }
        public TimeSpan CrossFadeTime
        {
            get { return this.crossFadeTime; }
            set { this.crossFadeTime = value; }
        }
        public TimeSpan CrossFadeElapsedTime
        {
            get { return this.crossFadeElapsedTime; }
        }
        public ExAnimationClip CrossFadeAnimationClip
        {
            get { return this.crossFadeAnimationClip; }
        }
        public ExInterpolationMode CrossFadeInterpolation
        {
            get
            {
                return this.crossFadeInterpolationMode;
            }
            set
            {
                this.crossFadeInterpolationMode = value;
                this.CrossFadeInterpolate = GetInterpolator(this.crossFadeInterpolationMode);
            }
        }
        #endregion

        #region Constructors
        /// <summary> Copy constructor </summary>
        public ExActorNode(ExActorNode node)
            : base(node)
        {
            // Bones and clips are shared with the source. The pose and transform arrays are
            // copied, so each copy animates on its own. The joint array starts empty, and
            // GetJointNode fills it on demand.
            this.skeletonBones = node.SkeletonBones;
            this.animationClips = node.AnimationClips;
            this.localBonePoses = new ExPose[node.LocalBonePoses.Length];
            this.skinnedBoneTransforms = new Matrix[node.SkinnedBoneTransforms.Length];
            this.jointNodes = new ExJointNode[node.JointNodes.Length];
            Array.Copy(node.LocalBonePoses, this.localBonePoses, this.localBonePoses.Length);
            Array.Copy(node.SkinnedBoneTransforms, this.skinnedBoneTransforms, this.skinnedBoneTransforms.Length);
            this.currentAnimationClip = node.CurrentAnimationClip;
            this.playbackMode = node.Playback;
            this.hasFinished = node.HasFinished;
            this.isPlaying = node.IsPlaying;
            this.loopEnabled = node.LoopEnabled;
            this.time = node.Time;
            this.speed = node.Speed;
            // Assigned through the properties so the blend delegates are rebuilt for this
            // instance.
            this.Interpolation = node.Interpolation;
            this.crossFadeEnabled = node.crossFadeEnabled;
            this.crossFadeInterpolationAmount = node.CrossFadeInterpolationAmount;
            this.crossFadeTime = node.CrossFadeTime;
            this.crossFadeElapsedTime = node.CrossFadeElapsedTime;
            this.crossFadeAnimationClip = node.CrossFadeAnimationClip;
            this.CrossFadeInterpolation = node.CrossFadeInterpolation;
        }
        
        /// <summary> Constructor </summary>
        /// <param name="triangleCount">트라이앵글 개수</param>
        /// <param name="vertexCount">버텍스의 개수</param>
        /// <param name="vertexStride">버텍스의 스트라이드</param>
        /// <param name="vertexDeclaration">버텍스 선언 정보</param>
        /// <param name="vertexBuffer">버텍스 버퍼 객체</param>
        /// <param name="indexBuffer">인덱스 버퍼 객체</param>
        /// <param name="effect">적용할 이펙트 객체</param>
        public ExActorNode(int triangleCount,
                          int vertexCount,
                          int vertexStride,
                          VertexDeclaration vertexDeclaration,
                          VertexBuffer vertexBuffer,
                          IndexBuffer indexBuffer,
                          Effect effect,
                          List<ExBone> skeletonBones,
                          Dictionary<string, ExAnimationClip> animationClips)
            : this("ExActorNode", triangleCount, vertexCount, vertexStride,
                    vertexDeclaration, vertexBuffer, indexBuffer, effect, 
                    skeletonBones, animationClips)
        {
        }
        /// <summary> Constructor </summary>
        /// <param name="triangleCount">트라이앵글 개수</param>
        /// <param name="vertexCount">버텍스의 개수</param>
        /// <param name="vertexStride">버텍스의 스트라이드</param>
        /// <param name="vertexDeclaration">버텍스 선언 정보</param>
        /// <param name="vertexBuffer">버텍스 버퍼 객체</param>
        /// <param name="indexBuffer">인덱스 버퍼 객체</param>
        /// <param name="effect">적용할 이펙트 객체</param>
        public ExActorNode(string name, int triangleCount, 
                            int vertexCount,
                            int vertexStride,
                            VertexDeclaration vertexDeclaration,
                            VertexBuffer vertexBuffer,
                            IndexBuffer indexBuffer,
                            Effect effect,
                            List<ExBone> skeletonBones,
                            Dictionary<string, ExAnimationClip> animationClips)
            : base(name, triangleCount, vertexCount, vertexStride,
                    vertexDeclaration, vertexBuffer, indexBuffer, effect)
        {
            this.skeletonBones = skeletonBones;
            this.animationClips = animationClips;

            // All three arrays take the bone count as their length. Every later loop relies on
            // index i meaning the same bone in each of them.
            this.localBonePoses = new ExPose[this.skeletonBones.Count];
            this.skinnedBoneTransforms = new Matrix[this.skeletonBones.Count];
            this.jointNodes = new ExJointNode[this.skeletonBones.Count];

            // SkinnedBoneTransforms 초기화
            for (int i = 0; i < this.skinnedBoneTransforms.Length; ++i)
            {
                // Identity until the first update that reaches UpdatePoseTransform.
                skinnedBoneTransforms[i] = Matrix.Identity;
            }

            // LocalBonePoses을 BindPose로 채움
            CopySkeletonBindPoses();
        }
        #endregion

        #region Clone method
        public override ExNode Clone()
        {
            ExActorNode node = new ExActorNode(this);
            return node;
        }
        #endregion

        #region DetachAllNodesFromAllJoints
        /// <summary>
        /// DetachAllNodesFromAllJoints 메서드
        /// 노드에 어태치된 모든 조인트 노드에 달려있는 서브 트리 및 루트 노드들을 디태치한다.
        /// </summary>
        public void DetachAllNodesFromAllJoints()
        {
            for (int i = 0; i < this.jointNodes.Length; ++i)
            {
                if (this.jointNodes[i] != null)
                {
                    this.jointNodes[i].DetachAllChild();
                }
            }
        }
        #endregion

        #region GetJointNode method
        /// <summary>
        /// GetJointIndex 메서드
        /// 조인트 이름으로 대응 되는 본의 인덱스를 검색한다.
        /// </summary>
        /// <param name="jointName">조인트 이름</param>
        /// <returns>본의 인덱스, 없으면 -1</returns>
        private int GetJointIndex(string jointName)
        {
            // Linear search by name. With duplicate names the first bone wins, and a miss returns
            // -1.
            for (int i = 0; i < this.skeletonBones.Count; ++i)
            {
                if (this.skeletonBones[i].Name == jointName)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// GetJointNode 메서드
        /// 조인트 이름으로 대응 되는 조인트 노드를 검색한다.
        /// 만약 조인트 노드를 생성한 적 없는 경우는 생성 후 리턴
        /// </summary>
        /// <param name="jointName">조인트 이름</param>
        /// <returns>조인트 이름으로 대응 되는 조인트 노드</returns>
        public ExJointNode GetJointNode(string jointName)
        {
            int boneIndex = GetJointIndex(jointName);
            if (boneIndex < 0)
            {
                throw new Exception("Can't find joint");
            }

            // Joint nodes are made on first request and cached per bone. Tag keeps the bone index
            // as a uint.
            if (this.jointNodes[boneIndex] == null)
            {
                this.jointNodes[boneIndex] = new ExJointNode(jointName, this);
                this.jointNodes[boneIndex].InvalidateWorldUpdate();
                this.jointNodes[boneIndex].Tag = (uint)boneIndex;
            }
            return this.jointNodes[boneIndex];
        }
        #endregion


        #region Update in node hierarchy
        /// <summary>
        /// Update 메서드(오버라이딩)
        /// LocalBonePoses와 SkinnedBoneTransforms를 갱신한다.
        /// 최종적으로는 스키닝 애니메이션을 위한 SkinnedBoneTransforms의 갱신이 필요하다.
        /// LocalBonePoses는 각 본의 바인드 포즈 or 어떤 애니메이션 클립으로 보간되는 경우의
        /// 포즈 정보를 담고 있다.
        /// </summary>
        /// <param name="gameTime">게임 시간</param>
        public override void Update(GameTime gameTime)
        {
            // When finished, paused or without a parent, the poses are left as they are. Joint
            // nodes are still updated, but their world transforms are not invalidated.
            if (this.hasFinished == true || this.isPlaying == false || this.Parent == null)
            {
                UpdateJointNodes(gameTime, false);
                return;
            }

            // Speed scales the elapsed ticks, so 16 ms at speed 0.5 advances 8 ms. A negative
            // speed makes Forward mode run backwards.
            TimeSpan elapsedTime = TimeSpan.FromTicks((long)(gameTime.ElapsedGameTime.Ticks * speed));
            // With no clip, the local poses keep their current values, which are the bind poses
            // after construction, and the matrices are still rebuilt.
            if (currentAnimationClip != null)
            {
                // Clip time advances first. A finishing fade then calls Start, which resets time
                // to zero, before the channels are sampled.
                UpdateAnimationTime(ref elapsedTime);
                if (crossFadeEnabled == true)
                {
                    UpdateCrossFadeTime(ref elapsedTime);
                }
                UpdateChannelPoses();
            }

            // Order matters here. Joint nodes are updated while SkinnedBoneTransforms still hold
            // the accumulated bone matrices, and only afterwards is the inverse bind pose
            // multiplied in.
            UpdatePoseTransform();
            UpdateJointNodes(gameTime, true);
            // This multiplies in place, so it must run once after each UpdatePoseTransform. A
            // second call applies the inverse bind pose twice.
            UpdateLocalBoneTransforms();
        }

        /// <summary>
        /// UpdateJointNodes 메서드
        /// 최종 본행렬이 구해지면 조인트 노드를 갱신한다.
        /// 추후에 조인트 노드에 붙어있는 서브 트리에 대한 갱신에 사용됨
        /// </summary>
        /// <param name="gameTime">게임 시간</param>
        private void UpdateJointNodes(GameTime gameTime, bool updateTransform)
        {
            for (int i = 0; i < this.jointNodes.Length; ++i)
            {
                if (this.jointNodes[i] != null)
                {
                    if (updateTransform)
                    {
                        // Invalidation happens only when the bone matrices were just rebuilt.
                        this.jointNodes[i].InvalidateWorldUpdate();
                    }
                    this.jointNodes[i].Update(gameTime);
                }
            }
        }
        #endregion

        #region Update local bone transform
        /// <summary>
        /// UpdateLocalBoneTransforms 메서드
        /// LocalBonePoses의 정보를 가지고 스키닝 애니메이션을 위한 본 행렬 팔레트 갱신
        /// 이때 본 행렬 팔레트는 모두 행렬계산이 되지 않고, 자식에게만 곱해진 값만 들어 있다.
        /// </summary>
        public void UpdateLocalBoneTransforms()
        {
            // Result = inverse bind pose * accumulated bone matrix, which is the palette entry
            // used for skinning.
            for (int i = 0; i < this.skinnedBoneTransforms.Length; ++i)
            {
                // 최종 스키닝애니메이션을 위한 변환행렬이다.
                this.skinnedBoneTransforms[i] =
                    this.skeletonBones[i].InverseBindPoseTransform *
                    this.skinnedBoneTransforms[i];
            }
        }
        #endregion

        #region Calculate local bone transform
        /// <summary>
        /// 지정된 관절(joint)의 로컬 공간 변환 계산
        /// UpdateLocalBoneTransforms 메서드와 달리 부모 공간만 곱해졌다가 아닌 초기 포즈에서의 행렬로 리턴된다.
        /// </summary>
        /// <param name="jointName">변환을 계산할 관절 이름</param>
        /// <returns>관절의 로컬 변환 행렬</returns>
        public Matrix CalculateLocalBoneTransform(string jointName)
        {
            // Throws if no bone has this name.
            int index = GetJointIndex(jointName);
            if (index == -1)
            {
                throw new Exception("jointName can't be found");
            }
            return CalculateLocalBoneTransform(index);
        }

        /// <summary>
        /// 지정된 관절(joint)의 로컬 공간 변환 계산
        /// UpdateLocalBoneTransforms 메서드와 달리 부모 공간만 곱해졌다가 아닌 초기 포즈에서의 행렬로 리턴된다.
        /// </summary>
        /// <param name="index">변환을 계산할 관절 인덱스 번호</param>
        /// <returns>관절의 로컬 변환 행렬</returns>
        public Matrix CalculateLocalBoneTransform(int index)
        {
            // Built from the current local poses, not the cached palette, so it matches
            // UpdatePoseTransform without the inverse bind pose.
            Matrix boneTransform = Matrix.CreateFromQuaternion(localBonePoses[index].Rotation);
            boneTransform.Translation = localBonePoses[index].Translation;

            // Scale multiplies only the columns of the rotation block. The translation row is left
            // unscaled.
            boneTransform.M11 *= localBonePoses[index].Scale.X;
            boneTransform.M21 *= localBonePoses[index].Scale.X;
            boneTransform.M31 *= localBonePoses[index].Scale.X;

            boneTransform.M12 *= localBonePoses[index].Scale.Y;
            boneTransform.M22 *= localBonePoses[index].Scale.Y;
            boneTransform.M32 *= localBonePoses[index].Scale.Y;

            boneTransform.M13 *= localBonePoses[index].Scale.Z;
            boneTransform.M23 *= localBonePoses[index].Scale.Z;
            boneTransform.M33 *= localBonePoses[index].Scale.Z;

            if (skeletonBones[index].Parent == null)
                return boneTransform;

            // Recurses up the parent chain, so the cost grows with the bone's depth.
            boneTransform *= CalculateLocalBoneTransform((int)skeletonBones[index].Parent.Index);
            return boneTransform;
        }
        #endregion


        #region Update poses
        /// <summary>
        /// UpdatePoseTransform 메서드
        /// LocalBonePoses의 정보를 가지고 각 본행렬을 갱신한다.
        /// 이때 본 행렬은 모두 행렬계산이 되어 있고 각 본에 해당 되는 본 행렬을 가지고,
        /// 최종 월드공간의 행렬로 변환되어 있지는 않다. (즉 루트본 이 world 행렬을 각각 곱하지 않는다.)
        /// 각 본의 인덱스에 해당 본의 부모의 인덱스값이 있기 때문에 이를 이용한다.
        /// </summary>
        private void UpdatePoseTransform()
        {
            // A child reads its parent's matrix from this same pass. Parents must therefore come
            // before their children in skeletonBones, or a child picks up last frame's parent
            // matrix.
            Matrix localTransform;
            int boneCount = skinnedBoneTransforms.Length;
            for (int i = 0; i < boneCount; ++i)
            {
                // 각 본의 로컬행렬을 만들어 낸다.
                localTransform = Matrix.CreateFromQuaternion(localBonePoses[i].Rotation);
                localTransform.Translation = localBonePoses[i].Translation;

                localTransform.M11 *= localBonePoses[i].Scale.X;
                localTransform.M21 *= localBonePoses[i].Scale.X;
                localTransform.M31 *= localBonePoses[i].Scale.X;

                localTransform.M12 *= localBonePoses[i].Scale.Y;
                localTransform.M22 *= localBonePoses[i].Scale.Y;
                localTransform.M32 *= localBonePoses[i].Scale.Y;

                localTransform.M13 *= localBonePoses[i].Scale.Z;
                localTransform.M23 *= localBonePoses[i].Scale.Z;
                localTransform.M33 *= localBonePoses[i].Scale.Z;

                // 최상위 노드가 아닌 경우
                if (skeletonBones[i].Parent != null)
                {
                    // 부모의 행렬을 가져온다.
                    int parentIndex = skeletonBones[i].Parent.Index;

                    // 최하위 노드가 아닌 놈들은 부모의 행렬을 곱해준다.
                    // 결국은 최상위 노드의 행렬이 모두 곱해지게 되어 자기보다상위
                    // 행렬들의 곱이 결과에 포함되게 된다.
                    skinnedBoneTransforms[i] = localTransform * skinnedBoneTransforms[parentIndex];
                }
                else
                {
                    // Root bones take their local matrix unchanged, and no world matrix is applied
                    // here.
                    skinnedBoneTransforms[i] = localTransform;
                }
            }
        }

        /// <summary>
        /// UpdateChannelPoses 메서드
        /// 현재 애니메이션 클립에 의해서 보간된 포즈들이 저장된 localBonePoses 를 갱신
        /// 각 채널에 있는 본들의 Pose 정보값을 채운다. (채널에 본이 없는 경우는 bindPose)
        /// </summary>
        private void UpdateChannelPoses()
        {
            // Bones with no channel in the current clip keep their existing local pose. That is
            // the bind pose after Start or a loop wrap.
            List<ExKeyframe> animationChannel;
            ExPose animPose;

            int boneCount = localBonePoses.Length;
            for (int i = 0; i < boneCount; ++i)
            {
                string boneName = skeletonBones[i].Name;
                if (currentAnimationClip.Channels.TryGetValue(boneName, out animationChannel))
                {
                    InterpolateChannelPose(animationChannel, time, out animPose);
                    localBonePoses[i] = animPose;
                }

                if (crossFadeEnabled == true)
                {
                    if (crossFadeAnimationClip.Channels.TryGetValue(boneName, out animationChannel))
                    {
                        TimeSpan crossFadeTime = TimeSpan.Zero;
                        InterpolateChannelPose(animationChannel, crossFadeTime, out animPose);
                    }
                    else // 채널에 현재 본이 없는 경우 바인드 포즈를 이용해서 CrossFade 보간
                    {
                        // Bones missing from the fade target blend toward their bind pose.
                        animPose = skeletonBones[i].BindPose;
                    }

                    if (this.CrossFadeInterpolate != null)
                    {
                        // crossFadeInterpolationAmount is the fraction of the fade time elapsed,
                        // as set in UpdateCrossFadeTime.
                        localBonePoses[i] = CrossFadeInterpolate(localBonePoses[i], animPose, this.crossFadeInterpolationAmount);
                    }
                }
            }
        }

        /// <summary>
        /// 채널 단위로 보간된 포즈를 얻어옴
        /// </summary>
        /// <param name="animationChannel">대상 채널</param>
        /// <param name="animationTime">애니메이션 시간</param>
        /// <param name="outPose">결과로 낳아온 보간 포즈</param>
        private void InterpolateChannelPose(List<ExKeyframe> animationChannel, TimeSpan animationTime, out ExPose outPose)
        {
            // 현재 채널의 키프레임들 중 현재 시간에 가장 가까운 이전 프레임의 번호를 가지고 온다.
            // 이때 시간은 유저가 현재 애니메이션을 멈추게 했을 경우에도 진행된다.
            int firstKeyframeIndex = ExAnimationChannel.GetKeyframeIndexByTime(animationChannel, ref animationTime);

            // 보간함수가 셋팅 되지 않은 경우는 바로 찾은 키프레임의 포즈를 전달한다.
            if (this.Interpolate == null)
            {
                outPose = animationChannel[firstKeyframeIndex].Pose;
                return;
            }

            // After the last keyframe the index wraps to 0, so the final segment blends toward the
            // first pose.
            int secondKeyframeIndex = (firstKeyframeIndex + 1) % animationChannel.Count;
            ExKeyframe firstKeyframe = animationChannel[firstKeyframeIndex];
            ExKeyframe secondKeyframe = animationChannel[secondKeyframeIndex];

            // firstKeyframe 과 secondKeyframe 의 keyframe 들 간의 사이의 시간차를 구한다.
            long timeBetweenKeyframes;
            // The last segment runs to the clip's end. For a 2 s clip with a last key at 1.5 s it
            // lasts 0.5 s. A zero gap returns the earlier pose and avoids dividing by zero. Keys
            // at 0.0 s and 0.4 s with time 0.1 s give amount 0.25.
            if (firstKeyframeIndex == animationChannel.Count - 1) // last frame 인경우
            {
                timeBetweenKeyframes = currentAnimationClip.Duration.Ticks - firstKeyframe.Time.Ticks;
            }
            else
            {
                timeBetweenKeyframes = secondKeyframe.Time.Ticks - firstKeyframe.Time.Ticks;
            }

            // 프레임간의 시간차
            if (timeBetweenKeyframes > 0)
            {
                // 마지막 프레임에서부터 현재 시간까지의 경과 시간 차이
                long timePassed = animationTime.Ticks - firstKeyframe.Time.Ticks;

                // 결과적으로 firstKeyframe 에서 다음 프레임으로 보간하고 싶은 정도
                float amount = (float)timePassed / (float)timeBetweenKeyframes;

                // 보간된 포즈를 구한다.
                outPose = this.Interpolate(firstKeyframe.Pose, secondKeyframe.Pose, amount);
            }
            else
            {
                // 마지막 프레임인 경우 그 프레임의 포즈를 전달한다.
                outPose = firstKeyframe.Pose;
            }
        }
        #endregion

        #region Update time
        /// <summary>
        /// 크로스 페이드 타임 갱신
        /// </summary>
        /// <param name="elapsedTime">경과 시간</param>
        private void UpdateCrossFadeTime(ref TimeSpan elapsedTime)
        {
            // The fade accumulates the speed-scaled time. While running, amount = elapsed /
            // fadeTime, so 0.25 s of a 1 s fade gives 0.25.
            this.crossFadeElapsedTime += elapsedTime;
            // Strict comparison: the amount reaches 1.0 when elapsed equals fadeTime, and the
            // switch happens on a later update.
            if (this.crossFadeElapsedTime > this.crossFadeTime)
            {
                this.crossFadeEnabled = false;
                this.crossFadeInterpolationAmount = 0.0f;
                this.crossFadeTime = TimeSpan.Zero;
                this.crossFadeElapsedTime = TimeSpan.Zero;

                // The target becomes the current clip from time zero with bind poses. It is then
                // sampled this same frame with the fade off.
                Start(this.crossFadeAnimationClip);
            }
            else
            {
                this.crossFadeInterpolationAmount =
                    (float)this.crossFadeElapsedTime.Ticks / (float)this.crossFadeTime.Ticks;
            }
        }

        /// <summary>
        /// 애니메이션 클립의 플레이 시간을 갱신
        /// </summary>
        /// <param name="elapsedTime">경과 시간</param>
        private void UpdateAnimationTime(ref TimeSpan elapsedTime)
        {
            // 'time' 에 elapsedTime 을 추가 또는 빼준다.
            if (playbackMode == ExPlaybackMode.Forward)
            {
                // Reverse mode subtracts, so time runs from Duration toward zero.
                time += elapsedTime;
            }
            else
            {
                time -= elapsedTime;
            }

            // presentTime 을 클립 내의 유효한 범위로 한정시킨다.
            if (time < TimeSpan.Zero || time > currentAnimationClip.Duration)
            {
                // 만약 애니메이션이 루핑 중이라면 0 과 클립의 duration 사이의 시간으로 되감은다.
                if (loopEnabled == true)
                {
                    // +시간으로 넘어간 경우는 되감고 -시간으로 넘어간 경우는 앞으로 감는다.
                    while (time > currentAnimationClip.Duration)
                    {
                        // The loops handle overshooting by several durations in one step; for a 1
                        // s clip, 2.3 s becomes 0.3 s. Each wrap also resets unanimated bones to
                        // their bind pose.
                        time -= currentAnimationClip.Duration;
                    }
                    while (time < TimeSpan.Zero)
                    {
                        time += currentAnimationClip.Duration;
                    }

                    // 애니메이션이 시작될 때 skeletonBones 의 bind pose 로 위치 이동
                    CopySkeletonBindPoses();
                }
                else // 루핑 중이 아니라면 애니메이션의 재생을 멈춤..
                {
                    // 만약 elaspedTime 이 duration 보다 큰 경우면 연산에 의해 duration 보다
                    // 작도록 경계 처리하고 그 외의 경우는 0 이하의 경우이므로 0으로 보낸다.
                    if (time > currentAnimationClip.Duration)
                    {
                        // Time clamps to whichever end was crossed, so a Reverse clip stops at
                        // zero.
                        time = currentAnimationClip.Duration;
                    }
                    else
                    {
                        time = TimeSpan.Zero;
                    }

                    // 애니메이션 클립이 더이상 재생될 필요가 없음
                    isPlaying = false;
                    // Once set, Update skips sampling until Play, or LoopEnabled = true together
                    // with Resume.
                    hasFinished = true;
                }
            }
        }
        #endregion

        #region Helper method
        /// <summary>
        /// SkeletonBones 리스트에 있는 본 애니메이션 pose 들을 localBonePoses 로 복사
        /// 애니메이션이 시작될 때나, 루핑이 끝나서 다시 재시작할 때 호출
        /// </summary>
        private void CopySkeletonBindPoses()
        {
            for (int i = 0; i < this.skeletonBones.Count; ++i)
            {
                this.localBonePoses[i] = this.skeletonBones[i].BindPose;
            }
        }
        #endregion

        #region Animation Control Methods
        private void Start(ExAnimationClip crossFadeAnimationClip)
        {
            // Resets time, flags and poses. Looping and playback mode are kept.
            this.currentAnimationClip = crossFadeAnimationClip;
            this.hasFinished = false;
            this.isPlaying = true;
            this.time = TimeSpan.Zero;
            CopySkeletonBindPoses();
        }

        /// <summary>
        /// Play 메서드
        /// 해당 이름의 애니메이션을 플레이한다.
        /// </summary>
        /// <param name="animName">애니메이션 클립 이름</param>
        /// <param name="loop">루프 플레이 여부</param>
        public void Play(string animName, bool loop)
        {
            // Replaying the same unfinished clip keeps its time. Calling Play with the same name
            // every frame therefore continues the clip instead of restarting it.
            if (currentAnimationClip == null || currentAnimationClip.Name != animName || hasFinished == true)
            {
                time = TimeSpan.Zero;
            }

            // A failed lookup leaves currentAnimationClip null before the exception is thrown.
            if (animationClips.TryGetValue(animName, out currentAnimationClip))
            {
                if (time < currentAnimationClip.Duration || isPlaying == false)
                {
                    hasFinished = false;
                    isPlaying = true;
                }
            }
            else
            {
                throw new Exception(string.Format("{0} is not found.", animName));
            }

            // Set through the property, so loop = true also clears hasFinished.
            LoopEnabled = loop;
        }

        /// <summary>
        /// Stop 메서드
        /// 현재 플레이 중인 애니메이션을 중간에서 멈출 수 있으며
        /// 처음 프레임의 포즈로 리셋됨
        /// </summary>
        public void Stop()
        {
            // Playback is marked on so Update samples time zero, then marked finished. Without a
            // parent, Update samples nothing.
            hasFinished = false;
            isPlaying = true;
            this.time = TimeSpan.Zero;
            this.Update(ZeroGameTime);
            hasFinished = true;
            isPlaying = false;
        }

        /// <summary>
        /// Pause 메서드
        /// </summary>
        public void Pause()
        {
            this.isPlaying = false;
        }

        /// <summary>
        /// Resume 메서드
        /// </summary>
        public void Resume()
        {
            this.isPlaying = true;
        }

        /// <summary>
        /// Pose 메서드
        /// 지정한 비율의 포즈를 계산 (이때 애니메이션 클립은 Play를 통해 설정되어있어야 한다.)
        /// </summary>
        /// <param name="poseTime">포즈의 비율 대상 애니메이션의 시간</param>
        public void Pose(float poseTime)
        {
            if (this.currentAnimationClip == null)
            {
                throw new Exception("No animation selected!");
            }

            // The flags are saved and restored, so a paused or finished actor can be posed without
            // starting playback.
            bool temp1 = this.hasFinished;
            bool temp2 = this.isPlaying;

            this.hasFinished = false;
            this.isPlaying = true;
            // poseTime is a fraction of the duration; 0.5 on a 2 s clip samples 1 s. Values
            // outside 0..1 go through the same wrap or clamp as playback.
            this.time = TimeSpan.FromTicks((long)(poseTime * this.currentAnimationClip.Duration.Ticks));
            Update(ZeroGameTime);

            this.hasFinished = temp1;
            this.isPlaying = temp2;
        }

        /// <summary>
        /// Pose 메서드
        /// </summary>
        /// <param name="animName">애니메이션 클립 이름</param>
        /// <param name="poseTime">포즈의 비율 대상 애니메이션의 시간</param>
        public void Pose(string animName, float poseTime)
        {
            // A failed lookup leaves currentAnimationClip null.
            if (animationClips.TryGetValue(animName, out this.currentAnimationClip))
            {
                Pose(poseTime);
            }
            else
            {
                throw new Exception(string.Format("{0} is not found.", animName));
            }
        }
        #endregion

        #region CrossFading Control Method
        /// <summary>
        /// 기본값(Linear 보간) CrossFade 메서드
        /// </summary>
        /// <param name="toAnim">보간대상 애니메이션</param>
        /// <param name="fadeTime">보간 시간</param>
        public void CrossFade(string toAnim, TimeSpan fadeTime)
        {
            CrossFade(toAnim, fadeTime, ExInterpolationMode.Linear);
        }
        
        /// <summary>
        /// CrossFdae 메서드
        /// 지정한 시간만큼 현재 재생되고 있는 애니메이션 클립포즈를 다른 클립의 포즈로 보간
        /// CrossFade 보간 시간 동안은 두 클립이 포즈가 계산되어진다.
        /// </summary>
        /// <param name="toAnim">보간대상 애니메이션</param>
        /// <param name="fadeTime">보간 시간</param>
        /// <param name="interpolation">보간 함수</param>
        public void CrossFade(string toAnim, TimeSpan fadeTime, ExInterpolationMode interpolation)
        {
            // 만약 crossFade 가 진행 중일 때 다시 CrossFade 가 호출된 경우
            if (crossFadeEnabled == true)
            {
                // Calling again mid-fade makes the previous target the current clip from time
                // zero, and the new fade starts from it.
                this.crossFadeInterpolationAmount = 0.0f;
                this.crossFadeTime = TimeSpan.Zero;
                this.crossFadeElapsedTime = TimeSpan.Zero;
                this.Start(this.crossFadeAnimationClip);
            }

            if (animationClips.TryGetValue(toAnim, out this.crossFadeAnimationClip))
            {
                this.crossFadeTime = fadeTime;
                this.crossFadeElapsedTime = TimeSpan.Zero;
                this.CrossFadeInterpolate = GetInterpolator(interpolation);

                // The fade only progresses in Update while a current clip is set and playing.
                this.crossFadeEnabled = true;
            }
            else
            {
                throw new Exception(String.Format("{0} is not found.", toAnim));
            }
        }
        #endregion

        #region Interpolate fuctions
        /// <summary>
        /// Returns null for None or any unlisted mode.
        /// </summary>
        private InterpolateDelegate GetInterpolator(ExInterpolationMode interpolationMode)
        {
            switch (interpolationMode)
            {
                case ExInterpolationMode.Linear:
                    return Lerp;
                case ExInterpolationMode.Spherical:
                    return Slerp;
                case ExInterpolationMode.CubicSpherical:
                    return SmoothSlerp;
            }
            // else, ExInterpolationMode.None
            return null;
        }
        #endregion

        #region Invalidate hierarchical method
        /// <summary>
        /// Attached joint nodes are invalidated along with this node.
        /// </summary>
        public override void InvalidateWorldUpdate()
        {
            for(int i = 0; i < this.JointNodes.Length; ++i)
            {
                if(this.JointNodes[i] != null)
                {
                    this.JointNodes[i].InvalidateWorldUpdate();
                }
            }
            base.InvalidateWorldUpdate();
        }
        #endregion

        #region Accept
        public override void Apply(GameTime gameTime, ExSceneGraphFunctor func)
        {
            func.Apply(gameTime, this);
        }

        #endregion
    }
}
