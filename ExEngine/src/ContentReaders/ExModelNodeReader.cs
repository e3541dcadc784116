/*
 * Deserializes one model node from compiled content. It reads a name, steps past two vectors and a
 * quaternion, and reads the primitive counts and GPU buffers. It then builds the node, hooks up
 * its shared effect, and finally reads a counted list of child nodes through the generic reader
 * and attaches each one.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using ExEngine.SceneGraph;

namespace ExEngine.ContentReaders
{
    public class ExModelNodeReader : ContentTypeReader<ExModelNode>
    {
        protected override ExModelNode Read(ContentReader input, ExModelNode existingInstance)
        {
            string name = input.ReadString();
            // These two vectors and the quaternion are read only to advance the stream. Their
            // values are discarded, but the reads must stay so that every later field lines up.
            input.ReadVector3();
            input.ReadVector3();
            input.ReadQuaternion();

            int primitiveType = input.ReadInt32();
            int primitiveCount = input.ReadInt32();
            int vertexCount = input.ReadInt32();

            VertexBuffer buffer = input.ReadObject<VertexBuffer>();
            IndexBuffer indices = input.ReadObject<IndexBuffer>();
            VertexDeclaration vertDecl = input.ReadObject<VertexDeclaration>();

            ExModelNode renderNode = new ExModelNode(name, primitiveType, primitiveCount, vertexCount,
                vertDecl, buffer, indices, null);

            // The effect is a shared resource that may be resolved later, so the node is built
            // with a null effect and this callback assigns the effect once the reader has loaded
            // it.
            input.ReadSharedResource<Microsoft.Xna.Framework.Graphics.Effect>(delegate(Microsoft.Xna.Framework.Graphics.Effect effect)
            {
                renderNode.Effect = effect;
            });

            // The child count comes straight from the stream, and zero means the node is a leaf.
            int nChildren = input.ReadInt32();
            for (int i = 0; i < nChildren; i++)
            {
                ExNode child = input.ReadObject<ExNode>();
                renderNode.AttachChild(child);
            }

            return renderNode;
        }
    }
}
