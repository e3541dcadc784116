// Stand-in for XNA 3.1's Microsoft.Xna.Framework.PlayerIndex, written from the project's calls.
namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3
    }
}
