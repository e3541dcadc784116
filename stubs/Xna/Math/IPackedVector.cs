// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics.PackedVector.IPackedVector, written from the project's calls.
namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    public interface IPackedVector
    {
        Vector4 ToVector4();
        void PackFromVector4(Vector4 vector);
    }

    public interface IPackedVector<TPacked> : IPackedVector
    {
        TPacked PackedValue { get; set; }
    }
}
