/*
 * Builds one textured menu item as a strip cut from a cone's surface, between two angles and over
 * a band of heights centred on coneHeight. The constructor makes a grid of vertices with two
 * triangles per cell and uploads both buffers. It then loads the MenuItem shader, binds the
 * texture and calls SetOverlay to give the shader its overlay parameters. SetOverlay can later
 * switch a second texture on or off; it depends on Effect, which is assigned only after the
 * buffers are built.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio {
    /// <summary>
    /// 菜单每一项的节点
    /// </summary>
    class MenuItemNode : ExModelNode {

        /// <summary>
        /// effect 顶点着色器错误，把UV坐标计算改为CPU计算，在绑定时按每一份绑定写入
        /// </summary>
        private Vector2 minUV;

        /// <summary>
        /// 是否使用覆盖层，例如遮罩等
        /// </summary>
        private bool overlay;

        public bool IsOverlay {
            get { return overlay; }
        }

        public MenuItemNode(Texture2D texture, Vector2 minUV, Vector2 maxUV, float coneRadius, float coneHeight, float minAngle, float maxAngle, float height)
            : base("MenuItemNode", PrimitiveType.TriangleList, null) {
            this.minUV = minUV;
            SetRenderStates();

            // Each column spans about 0.4 units of arc and each row about 0.2 units of height. For
            // example, a 90 degree span on radius 2 gives ceil(1.571*2/0.4) = 8 columns, and a
            // height of 1 gives 5 rows.
            int usePart = (int)System.Math.Ceiling(MathHelper.ToRadians(maxAngle - minAngle) * coneRadius / 0.4f);
            int heightPart = (int)System.Math.Ceiling(height / 0.2f);

            // In that example there are 9 by 6 = 54 vertices and 6*8*5 = 240 indices. Because the
            // indices are 16-bit, the grid is limited to 65536 vertices.
            int vertexCount = (usePart + 1) * (heightPart + 1);
            int p_Vert = 0;
            VertexPositionTexture[] vertices = new VertexPositionTexture[vertexCount];

            int indexCount = 6 * usePart * heightPart;
            int p_Index = 0;
            ushort[] indices = new ushort[indexCount];

            float startH = coneHeight - height / 2.0f;
            float endH = coneHeight + height / 2.0f;
            for (int i = 0; i <= heightPart; i++) {
                float vparam = (float)i / heightPart;
                float curH = MathHelper.Lerp(startH, endH, vparam);
                // The radius grows linearly from the apex at height 0, so a row at curH =
                // coneHeight lies exactly on coneRadius.
                float curRadius = coneRadius * curH / coneHeight;
                for (int j = 0; j <= usePart; j++) {
                    float uparam = (float)j / usePart;
                    // Angles run from maxAngle to minAngle as uparam rises, so the u texture
                    // coordinate increases from the maxAngle edge.
                    float angle = MathHelper.ToRadians(MathHelper.Lerp(maxAngle, minAngle, uparam));
                    //position
                    Vector3 position = new Vector3(curRadius * (float)System.Math.Cos(angle), coneHeight - curH, curRadius * (float)System.Math.Sin(angle));
                    //uv
                    Vector2 uv = new Vector2(MathHelper.Lerp(minUV.X, maxUV.X, uparam), MathHelper.Lerp(minUV.Y, maxUV.Y, vparam));

                    vertices[p_Vert++] = new VertexPositionTexture(position, uv);

                    if (j < usePart && i < heightPart) {
                        // Each cell splits into two triangles over its four corners: this vertex,
                        // its right neighbour, and the two vertices one row stride (usePart + 1)
                        // further on.
                        ushort startindex = (ushort)(i * (usePart + 1) + j);
                        ushort nextaindex = (ushort)(startindex + 1);
                        ushort nextbindex = (ushort)(startindex + (usePart + 1));
                        ushort endindex = (ushort)(nextbindex + 1);
                        indices[p_Index++] = startindex;
                        indices[p_Index++] = nextaindex;
                        indices[p_Index++] = nextbindex;

                        indices[p_Index++] = nextaindex;
                        indices[p_Index++] = endindex;
                        indices[p_Index++] = nextbindex;
                    }
                }
            }

            CreateVertexBuffer(BufferUsage.WriteOnly, VertexPositionTexture.VertexElements, vertexCount, VertexPositionTexture.SizeInBytes);
            SetVertexBufferData(vertices);
            // The size is given in bytes, two per 16-bit index.
            CreateIndexBuffer(indices.Length * 2, BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
            SetIndexBufferData(indices);
            Effect = ExSingleton<ExContent>.Instance.LoadEffect(@"Shaders\MenuItem", true);
            Effect.Parameters.GetParameterBySemantic("DIFFUSEMAP0").SetValue(texture);
            SetOverlay(null, Vector2.Zero, Vector2.Zero);
        }

        private void SetRenderStates() {
            SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            SetRenderState(ExRenderState.None, true);
        }

        public void SetOverlay(Texture2D texture, Vector2 startUV, Vector2 dimUV) {
            if (texture == null) {
                overlay = false;
                // With no overlay the tint is all zero. With an overlay, alpha 0.7 darkens the
                // base item beneath it.
                ColorTint = new Vector4(0, 0, 0, 0);
            } else {
                overlay = true;
                //设置非覆盖层下的TintColor,遮罩
                ColorTint = new Vector4(0, 0, 0, 0.7f);
                Effect.Parameters["OverlayStartUV"].SetValue(startUV);
                Effect.Parameters["OverlayDimUV"].SetValue(dimUV);
            }
            //注意 Effect 在 ExModelNode中构造函数中构造为null
            Effect.Parameters["Overlay"].SetValue(overlay);
            Effect.Parameters["MinUV"].SetValue(minUV);
            Effect.Parameters["OverlayTexture"].SetValue(texture);
        }
    }
}
