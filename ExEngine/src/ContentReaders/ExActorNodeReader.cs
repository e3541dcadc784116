/*
 * Builds an animated actor node from serialized content by reading fields in a fixed order: name,
 * bounds and rotation, mesh counts and GPU buffers, skeleton bones, animation clips, the effect,
 * and finally child nodes. Bones are read in two passes, so parent links are resolved only after
 * every bone exists. The node is constructed before its effect arrives, and the effect is filled
 * in through a shared-resource callback.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using ExEngine.SceneGraph;
using ExEngine.Animation;


namespace ExEngine.ContentReaders
{
    public class ExActorNodeReader : ContentTypeReader<ExActorNode>
    {
        protected override ExActorNode Read(ContentReader input, ExActorNode existingInstance)
        {
            string name = input.ReadString();
            Vector3 center = input.ReadVector3();
            Vector3 extent = input.ReadVector3();
            Quaternion quat = input.ReadQuaternion();

            // model
            int triangleCount = input.ReadInt32();
            int vertexCount = input.ReadInt32();
            int vertexStrtide = input.ReadInt32();

            VertexBuffer vertexBuffer = input.ReadObject<VertexBuffer>();
            IndexBuffer indexBuffer = input.ReadObject<IndexBuffer>();
            VertexDeclaration vertexDeclaration = input.ReadObject<VertexDeclaration>();           

            // ExBone
            int boneCount = input.ReadInt32();
            List<ExBone> animBones = new List<ExBone>(boneCount);

            // 트리를 만들기 위한 1차 작업
            for(int i = 0; i < boneCount; ++i)
            {
                // The first pass only creates bones, so a bone can name a parent whose index comes
                // later in the list.
                animBones.Add(ExBone.Read(input));
            }
            for (int i = 0; i < boneCount; ++i)
            {
                // Any negative index marks a root bone; a non-negative index must be below
                // boneCount, or the list indexer throws.
                int parentIndex = input.ReadInt32();
                if (parentIndex >= 0)
                {
                    animBones[i].Parent = animBones[parentIndex];
                }
                else
                {
                    animBones[i].Parent = null;
                }
            }

            // AnimationClip
            int animClipCount = input.ReadInt32();
            Dictionary<string, ExAnimationClip> animClips =
                new Dictionary<string, ExAnimationClip>(animClipCount);
            for (int i = 0; i < animClipCount; ++i)
            {
                ExAnimationClip animClip = ExAnimationClip.Read(input);
                // Clips are keyed by name, so a later clip with a duplicate name replaces the
                // earlier one.
                animClips[animClip.Name] = animClip;
            }


            // Assemble all values into a new ExActorNode.
            ExActorNode actorNode = new ExActorNode(name, triangleCount, vertexCount, vertexStrtide,
                                                     vertexDeclaration, vertexBuffer, indexBuffer,
                                                     null, animBones, animClips);
            // Shared resources may be resolved after Read returns, so the effect is passed as null
            // to the constructor and assigned here when the callback runs.
            input.ReadSharedResource<Effect>(delegate(Effect effect)
            {
                actorNode.Effect = effect;
            });

            int numOfChildren = input.ReadInt32();
            for (int i = 0; i < numOfChildren; ++i)
            {
                // Children are read as ExNode, and each child's type reader is chosen by its
                // serialized type, so nested actors or other nodes recurse through their own
                // readers.
                var child = input.ReadObject<ExNode>();
                actorNode.AttachChild(child);
            }

            return actorNode;
        }
    }
}
