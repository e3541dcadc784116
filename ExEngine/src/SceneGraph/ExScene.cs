/*
 * Holds three static root nodes; they stay null until InitializeDefaultSceneGraphs runs, and a
 * later call replaces them with new nodes.
 */
namespace ExEngine.SceneGraph
{
    public class ExScene : ExSingleton<ExScene>
    {
        public static ExNode Render;

        public static ExNode Render2d;

        public static ExNode RenderPx;

        internal void InitializeDefaultSceneGraphs()
        {
            Render = new ExNode("Render");
            Render2d = new ExNode("Render2d");
            RenderPx = new ExNode("RenderPx");
        }
    }
}
