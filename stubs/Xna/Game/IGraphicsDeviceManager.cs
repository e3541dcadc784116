// Stand-in for XNA 3.1's Microsoft.Xna.Framework.IGraphicsDeviceManager, written from the project's calls.
namespace Microsoft.Xna.Framework
{
	public interface IGraphicsDeviceManager
	{
		bool BeginDraw();
		void CreateDevice();
		void EndDraw();
	}
}
