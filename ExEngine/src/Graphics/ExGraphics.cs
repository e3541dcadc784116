/*
 * Wraps the XNA graphics device manager as an engine-wide singleton that other engine code goes
 * through for drawing. Initialize creates the manager and hooks its events, and the device,
 * render-state and SpriteBatch fields are filled only when DeviceCreated fires, so most members
 * need a created device first. The class also keeps a list of cameras and two lists of render
 * targets: a sorted list, used for name lookups, and a slot list whose indices stay stable because
 * removed entries are set to null. SetRenderState writes to the device only when a value differs
 * from the cached copies in the current* fields, and ResetRenderState brings the cache and the
 * device back to one known state.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.SceneGraph;
using SteamWrapper;
#endregion

namespace ExEngine.Graphics
{
	/// <summary>
	/// 这个单体类管理XNA图型设备，其他类应该使用这个类来访问XNA的图型资源。
	/// </summary>
	public class ExGraphics : ExSingleton<ExGraphics>
	{
		# region 常量定义

		/// <summary>
		/// 屏幕渲染目标的名称。
		/// </summary>
		public const string ScreenRenderTarget = "screenRT";

		# endregion // 常量定义
		
		# region 事件

		/// <summary>
		/// Viewport被改变时发生。
		/// </summary>
		public event ExDelegates.ViewportChangedEventHandler ViewportChanged;

		/// <summary>
		/// 一个2D渲染摄像机。
		/// </summary>
		public ExCamera Render2dCamera{ get{ return GetCamera("render2dCamera"); } }

		/// <summary>
		/// 一个可以渲染像素信号的渲染摄像机。
		/// </summary>
		public ExCamera RenderPxCamera{ get{ return GetCamera("renderPxCamera"); } }

		/// <summary>
		/// 一个场景图形渲染摄像机。
		/// </summary>
		public ExCamera RenderCamera{ get{ return GetCamera("renderCamera"); } }
		
		/// <summary>
		/// 渲染窗口的Client区域有变更时发生。
		/// </summary>
		public event EventHandler ClientSizeChanged
		{
			// The handler is attached to the window stored by Initialize, so subscribing before
			// Initialize dereferences a null window.
			add { window.ClientSizeChanged += value; }
			remove { window.ClientSizeChanged -= value; }
		}

		# endregion // 事件
		
		# region 字段
		
		# region 相机列表

		/// <summary>
		/// 场景中的相机是从没有经过排序的
		/// </summary>
		List<ExCamera> cameraList = new List<ExCamera>();

		# endregion // 相机列表

		# region 渲染目标

		/// <summary>
		/// 场景中的渲染目标是经过排序的
		/// </summary>
		ExSortedList<ExRenderTarget> sortedRenderTargets = new ExSortedList<ExRenderTarget>();

		/// <summary>
		/// 不按顺序放置的渲染目标，方便管理
		/// </summary>
		List<ExRenderTarget> renderTargets = new List<ExRenderTarget>();

		# endregion // 渲染目标

		# region 渲染状态相关变量

		/// <summary>
		/// These fields mirror what was last written to the device so SetRenderState can skip
		/// redundant writes; a device write made without updating them leaves the cache out of step
		/// until ResetRenderState.
		/// </summary>
		private ExRenderState currentRenderState = ExRenderState.Default;
		private BlendFunction currentBlendFunction = BlendFunction.Add;
		private Blend currentSourceBlend = Blend.One;
		private Blend currentDestinationBlend = Blend.Zero;
		private CompareFunction currentAlphaFunction = CompareFunction.Always;
		private int currentReferenceAlpha = 0;

		# endregion // 渲染状态相关变量

		# region 友员变量

		/// <summary>
		/// 深度缓冲是否已经被解析
		/// </summary>
		public bool DepthBufferResolved
		{
			get { return depthBufferResolved; }
			internal set { depthBufferResolved = value; }
		}
		/// <summary>
		/// This class only stores the flag; other engine modules set it through the internal
		/// setter.
		/// </summary>
		private bool depthBufferResolved = false;

		/// <summary>
		/// 后备缓冲是否已经被解析到resolveTexture
		/// </summary>
		public bool BackBufferResolved
		{
			get { return backBufferResolved; }
			internal set { backBufferResolved = value; }
		}
		private bool backBufferResolved = false;

		# endregion // 友员变量

		/// <summary>
		/// 显示区域
		/// </summary>
		private List<ExViewport> viewportList = new List<ExViewport>();

		# endregion // 字段
		
		# region 属性

		/// <summary>
		/// GraphicsDevice的填充模式。
		/// </summary>
		public FillMode FillMode
		{
			// Uses the RenderState reference taken in GraphicsDeviceCreated, so it is null until
			// the device exists.
			get { return renderState.FillMode; }
			set { renderState.FillMode = value; }
		}
		
		/// <summary>
		/// 获取当前图形设备的显示区域
		/// </summary>
		public Viewport Viewport
		{
			// Viewport is a struct, so changing the returned copy does not affect the device;
			// SetViewport applies a new one.
			get{ return graphicsDevice.Viewport; }
		}

		/// <summary>
		/// 是否管理同步垂直空白
		/// </summary>
		public bool SynchronizeWithVerticalRetrace
		{
			get{ return graphics.SynchronizeWithVerticalRetrace;}
			set{ graphics.SynchronizeWithVerticalRetrace = value;}
		}

		/// <summary>
		/// 渲染2D场景所使用的SpriteBatch，用户应该通过这个属性开始和结束一次2D绘制操作
		/// </summary>
		public SpriteBatch SpriteBatch
		{
			// The setter replaces the batch made in GraphicsDeviceCreated, and
			// GraphicsDeviceManagerDisposed disposes whatever batch is stored at that time.
			get { return spriteBatch; }
			set { spriteBatch = value; }
		}
		private SpriteBatch spriteBatch;

		// 用友员属性暴露数据给其他ExEngine模块使用
		
		/// <summary>
		/// 当前游戏实例使用的GraphicsDevice用于图形渲染
		/// </summary>
		internal GraphicsDevice GraphicsDevice
		{
			get { return graphicsDevice; }
		}

		# endregion // 属性

		# region 方法
		
		#region Initialize

		/// <summary>
		/// 初始化。
		/// </summary>
		/// <param name="game">本ExEngine.Graphics对应的游戏实例。</param>
		internal void Initialize(ExGame game)
		{
			// Constructing the manager with the game registers it with that game; the device is
			// created later, raising PreparingDeviceSettings first and then DeviceCreated, which
			// is why both handlers are attached here.
			window = game.Window;
			graphics = new GraphicsDeviceManager(game);
			graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(PreparingDeviceSettings);

			graphics.DeviceCreated += new EventHandler(GraphicsDeviceCreated);
			graphics.DeviceReset += new EventHandler(GraphicsDeviceReset);
			graphics.Disposed += new EventHandler(GraphicsDeviceManagerDisposed);
		}
		
		/// <summary>
		/// 在设备被重置后调用。
		/// </summary>
		private void GraphicsDeviceReset(object sender, EventArgs e)
		{
		}
		private GameWindow window;

		/// <summary>
		/// XNA中的一个类，可以调整渲染参数，检查设备状态和创建新的渲染设备
		/// </summary>
		private GraphicsDeviceManager graphics;

		/// <summary>
		/// ExEngine.Graphics中对XNA的GraphicsDevice的引用，XNA的GraphicsDevice是真正的渲染设备，是图形绘画的核心
		/// </summary>
		private GraphicsDevice graphicsDevice;
		/// <summary>
		/// Cached reference to the device's RenderState; every state write in SetRenderState and
		/// ResetRenderState goes through it.
		/// </summary>
		private RenderState renderState;

		/// <summary>
		/// GraphicsDevice创建之后调用
		/// </summary>
		private void GraphicsDeviceCreated(object sender, EventArgs e)
		{
			// graphicsDevice, renderState and spriteBatch are all assigned here, so members that
			// use them are usable only after device creation.
			graphicsDevice = graphics.GraphicsDevice;
			renderState = graphicsDevice.RenderState;
			spriteBatch = new SpriteBatch(graphicsDevice);
		}

		/// <summary>
		/// 如果扔掉了GraphicsDeviceManager，那么该事件将会被响应
		/// </summary>
		private void GraphicsDeviceManagerDisposed(object sender, EventArgs e)
		{
			// Disposes the batch that belongs to the device that is going away.
			spriteBatch.Dispose();
		}
		#endregion // Initialize
		
		#region UpdateGraphicsBuffer

		/// <summary>
		/// 更新后台缓冲和深度缓冲。
		/// </summary>
		/// <remarks>当窗口大小改变时调用。</remarks>
		/// <param name="width">后台缓冲宽度。</param>
		/// <param name="height">后台缓冲高度。</param>
		/// <param name="fullscreen">是否全屏显示。</param>
		public void UpdateGraphicsBuffer(int width, int height, bool fullscreen)
		{
			// A zero or negative size is raised to 1, so a minimized window that reports 0x0 still
			// gets a 1x1 back buffer.
			if(width <= 0) width = 1;
			if(height <= 0) height = 1;

			graphics.PreferredBackBufferWidth = width;
			graphics.PreferredBackBufferHeight = height;
			graphics.IsFullScreen = fullscreen;
			
			// If the requested size cannot be used full screen according to IsFullScreenAvailable,
			// the request drops to windowed mode at the same size instead of failing.
			if(fullscreen)
				if(!TrinoSteamWrapper.IsFullScreenAvailable(width, height))
					graphics.IsFullScreen = false;
			
			// The preferred size and mode set above only reach the device when ApplyChanges runs.
			graphics.ApplyChanges();
		}
		#endregion // UpdateGraphicsBuffer

		/// <summary>
		/// 通知注册事件的方法当前的Viewport。
		/// </summary>
		public void UpdateViewport()
		{
			// The event field is null when nobody has subscribed, so the check avoids a
			// NullReferenceException.
			if(ViewportChanged != null)
			{
				// The handler takes the viewport by ref, so it gets a local copy; changes a
				// handler makes do not reach the device.
				Viewport viewport = Viewport;
				ViewportChanged(ref viewport);
			}
		}

		/// <summary>
		/// 切换全屏模式。
		/// </summary>
		public void ToggleFullScreen()
		{
			graphics.ToggleFullScreen();
		}
		#region 相机操作

		/// <summary>
		/// 添加相机。
		/// </summary>
		/// <remarks>
		/// 如果已经存在，则该操作无效。
		/// <para>一个相机可以创建在一个渲染目标上的多个视口。</para>
		/// </remarks>
		/// <param name="camera">要添加的相机。</param>
		/// <returns>相机的索引。</returns>
		public int AddCamera(ExCamera camera)
		{
			// IndexOf finds an existing entry through Equals, so adding the same camera twice
			// returns its first index instead of a duplicate entry.
			int index = cameraList.IndexOf(camera);
			if(index == -1)
			{
				// The count taken before Add is the new element's position; with 2 cameras stored,
				// the new one gets index 2.
				index = cameraList.Count;
				cameraList.Add(camera);
			}

			return index;
		}
		
		/// <summary>
		/// 切换相机，并通知注册相机删除事件的方法。
		/// 注意，在相机切换之后，原来的相机依然保留在队列中，直到调用GarbageCollectCamera()为止。
		/// </summary>
		/// <param name="oldCamera">要被替换的相机。</param>
		/// <param name="newCamera">替换的相机。</param>
		/// <returns>成功，false，如果没有oldCamera这个相机。</returns>
		public bool SwitchCamera(ExCamera oldCamera, ExCamera newCamera)
		{
			// Only the first match is replaced, and it keeps its slot, so an index returned
			// earlier by AddCamera now refers to newCamera.
			for(int i = 0; i < cameraList.Count; i++)
			{
				if(cameraList[i] == oldCamera)
				{
					cameraList[i] = newCamera;
					NotifyCameraSwitched(oldCamera, newCamera);
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// 获得指定名字的相机。
		/// </summary>
		/// <returns>指定名字的相机，null如果没有名字为cameraName的相机。</returns>
		public ExCamera GetCamera(string cameraName)
		{ return cameraList.Find(delegate(ExCamera camera){ return camera.Name == cameraName; }); }
		
		/// <summary>
		/// 获得指定索引的相机。
		/// </summary>
		/// <returns>指定索引的相机。</returns>
		public ExCamera GetCamera(int index)
		{ return cameraList[index]; }

		/// <summary>
		/// 获得相机索引。
		/// </summary>
		/// <returns>指定名字的相机的索引，-1如果没有名字为cameraName的相机。</returns>
		public int GetCameraIndex(string cameraName)
		{ return cameraList.FindIndex(delegate(ExCamera camera){ return camera.Name == cameraName; }); }
		
		/// <summary>
		/// 移出指定名字的相机。
		/// </summary>
		/// <param name="cameraName">要删除相机的名字。</param>
		/// <returns>是否成功删除了相机。如果没有名为cameraName的相机，删除失败。</returns>
		public bool RemoveCamera(string cameraName)
		{
			// RemoveAt shifts later cameras down by one: with cameras at 0, 1 and 2, removing
			// index 1 moves the former index 2 to index 1, so stored indices can become stale.
			int index = GetCameraIndex(cameraName);
			if(index >= 0)
			{
				// Notification happens before removal, while the camera is still in the list.
				NotifyCameraRemoved(cameraList[index]);
				cameraList.RemoveAt(index);
				return true;
			}
			return false;
		}

		/// <summary>
		/// 移出全部相机。
		/// </summary>
		public void RemoveAllCameras()
		{
			// Each camera is notified before the list is cleared in one step.
			for(int i = 0; i<cameraList.Count; i++)
				NotifyCameraRemoved(cameraList[i]);
			cameraList.Clear();
		}
		private void NotifyCameraRemoved(ExCamera camera)
		{
		}

		private void NotifyCameraSwitched(ExCamera oldCamera, ExCamera newCamera)
		{
		}
		#endregion //　相机操作

		#region 多渲染目标相关操作

		/// <summary>
		/// 添加渲染目标。
		/// </summary>
		/// <remarks>
		/// 如果渲染目标已经存在，则该操作无效。
		/// <para>这将导致渲染目标按照它们的<i>execute</i>属性排序，通过
		/// 索引取目标会返回排序后结果。注意RenderSystem内部排序了，
		/// 所以这只对调用GetSortedRenderTargetIterator()方法之前调用有效，
		/// 运行调用顺序将会改变。因此，除了在调用该方法后的render system
		/// 内部使用外，最好不要通过索引来引用渲染目标。</para>
		/// </remarks>
		/// <param name="renderTarget">渲染目标</param>
		/// <returns>渲染目标的索引。</returns>
		public int AddRenderTarget(ExRenderTarget renderTarget)
		{
			// 让渲染目标排队，保证符合渲染逻辑
			sortedRenderTargets.Insert(renderTarget);

			// 如果renderTarget数组里有空闲区则返回1个该区域的索引
			for(int i = 0; i < renderTargets.Count; i++)
				if (renderTargets[i] == null)
				{
					// A slot emptied by RemoveRenderTarget is reused first, so other targets keep
					// their indices; with slots [A, null, C], a new target D lands at index 1.
					renderTargets[i] = renderTarget;
					return i;
				}

			// 如果renderTargets数组里没有空闲区则添加，返回renderTargets.Count - 1
			// 上面已经确保了renderTargets和sortedRenderTargets的一致性
			renderTargets.Add(renderTarget);
			// With no free slot, the target is appended and its index is the last position.
			return renderTargets.Count - 1;
		}

		/// <summary>
		/// 获得指定名字的渲染目标。
		/// </summary>
		/// <param name="renderTargetName">渲染目标的名字。</param>
		/// <returns>null如果没有名为renderTargetName的渲染目标。</returns>
		public ExRenderTarget GetRenderTarget(string renderTargetName)
		{
			// The search runs over the sorted list, so when several targets share a name, the one
			// earliest in sortedRenderTargets is returned.
			ExRenderTarget result = null;
			for(int i = 0; i < sortedRenderTargets.Count; i++)
			{
				result = sortedRenderTargets[i];
				if(result.Name == renderTargetName)
					return result;
			}
			return null;
		}

		/// <summary>
		/// 根据渲染目标的索引获得指定渲染目标。
		/// </summary>
		/// <param name="renderTargetIndex">渲染目标索引。</param>
		/// <returns>null如果没有索引为renderTargetIndex的渲染目标。</returns>
		internal ExRenderTarget GetRenderTarget(int renderTargetIndex)
		{
			// No bounds check: a removed slot returns null, and an index outside the list throws
			// ArgumentOutOfRangeException.
			return renderTargets[renderTargetIndex];
		}

		/// <summary>
		/// 获得指定渲染目标的索引。
		/// </summary>
		/// <param name="renderTargetName">渲染目标名字。</param>
		/// <returns>-1如果没有名为renderTargetName的渲染目标。</returns>
		public int GetRenderTargetIndex(string renderTargetName)
		{
			// The null test is needed because removed targets leave null slots in this list.
			return renderTargets.FindIndex(delegate(ExRenderTarget renderTarget){ return renderTarget != null && renderTarget.Name == renderTargetName; });
		}

		/// <summary>
		/// 根据渲染目标的索引获得其名字。
		/// </summary>
		/// <param name="renderTargetIndex">渲染目标索引。</param>
		/// <returns>null如果没有索引为renderTargetIndex的渲染目标。</returns>
		internal string GetRenderTargetName(int renderTargetIndex)
		{
			// Unlike GetRenderTarget(int), this checks range and empty slots and returns null
			// instead of throwing.
			if( 0 <= renderTargetIndex && renderTargetIndex < renderTargets.Count && renderTargets[renderTargetIndex] != null )
				return renderTargets[renderTargetIndex].Name;
			return null;
		}

		/// <summary>
		/// 替换指定名字的渲染目标为另一个渲染目标。
		/// </summary>
		/// <param name="renderTargetName">要替换渲染目标的名字。</param>
		/// <param name="newRT">要替换渲染目标。</param>
		/// <returns>被替换的渲染目标，否则为null。</returns>
		internal RenderTarget2D SwapRenderTarget(string renderTargetName, RenderTarget2D newRT)
		{
			// The surface is replaced on the ExRenderTarget object itself, so the same object's
			// entry in renderTargets sees the new surface too; the old surface is handed back to
			// the caller.
			for(int i = 0; i < sortedRenderTargets.Count; i++)
			{
				if(sortedRenderTargets[i].Name == renderTargetName)
				{
					RenderTarget2D result = sortedRenderTargets[i].RenderTarget;
					sortedRenderTargets[i].RenderTarget = newRT;
					return result;
				}		
			}

			return null;
		}

		/// <summary>
		/// 移出指定名字的渲染目标。
		/// </summary>
		/// <param name="renderTargetName">要删除的渲染目标。</param>
		/// <returns>成功，false，如果没有名为renderTargetName的渲染目标。</returns>
		public bool RemoveRenderTarget(string renderTargetName)
		{
			// Only the first sorted entry with this name is removed, but every slot in
			// renderTargets with that name is cleared.
			for(int i = 0; i < sortedRenderTargets.Count; i++)
			{
				if(sortedRenderTargets[i].Name == renderTargetName)
				{
					// 清除渲染目标列表里的数据
					sortedRenderTargets.RemoveAt(i);
					// Slots are set to null rather than removed so the indices of the other
					// targets stay valid.
					for(int j = 0; j < renderTargets.Count; j++)
						if (renderTargets[j] != null && renderTargets[j].Name == renderTargetName)
							renderTargets[j] = null;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 清除所有已排队的渲染目标。
		/// </summary>
		public void RemoveAllsortedRenderTargets()
		{
			// After both lists are cleared, the next AddRenderTarget starts again at index 0.
			sortedRenderTargets.Clear();
			renderTargets.Clear();
		}

		#endregion // 多渲染目标相关操作

		#region 创建和操作效果

		/// <summary>
		/// 用编译好的效果代码创建效果。
		/// </summary>
		public Effect CreateEffect(byte[] effectCode, CompilerOptions options, EffectPool pool)
		{
			// Needs the device created, since graphicsDevice is passed straight to the Effect
			// constructor.
			return new Effect(graphicsDevice, effectCode, options, pool);
		}
		#endregion // 创建和操作效果
		
		#region 更新图形引擎

		/// <summary>
		/// 更新图形引擎
		/// </summary>
		/// <param name="gameTime">当前游戏时间快照</param>
		public void Update(GameTime gameTime)
		{
			// 如果需要处理BackBuffer相关的视觉校正效果，则确保BackBuffer的存在
			if(ExSingleton<ExEngine.PostProcessor.ExPostProcessManager>.Instance.UpdateSceneTexture ||
				ExSingleton<ExMessenger>.Instance.GetRegistrantCount("PPUpdateMsg_BackBuffer") > 0)
				ValidateBackBuffer();
		}

		/// <summary>
		/// 清空当前渲染目标
		/// </summary>
		public void Clear(ClearOptions options, Color color, float depth, int stencil)
		{
			// Clears only the render target and buffers currently bound to the device, using the
			// given options.
			graphicsDevice.Clear(options, color, depth, stencil);
		}

		private Effect clearFX;
		private VertexBuffer vb;
		private VertexDeclaration vertexDecl;

		/// <summary>
		/// 清空XNA渲染目标
		/// </summary>
		public void ClearRenderTarget(Vector4 clearValue)
		{
			// The effect, vertex declaration and vertex buffer are created on the first call and
			// reused afterwards, so later calls only set state and draw.
			if(clearFX == null)
				clearFX = ExSingleton<ExContent>.Instance.Load<Effect>("Shaders\\Core\\ExEngine.Core.Clear");
			if(vertexDecl == null)
			{
				vertexDecl = new VertexDeclaration(graphicsDevice, VertexPositionTexture.VertexElements);
			}

			if(vb == null)
			{
				// The off-center projection maps the unit square to clip space by x' = 2x - 1 and
				// y' = 2y - 1, so (0,0) becomes (-1,-1) and (1,1) becomes (1,1); the quad
				// therefore covers the whole viewport.
				Matrix orthoProjection = Matrix.CreateOrthographicOffCenter(0, 1, 0, 1, -1, 1);
				VertexPositionTexture[] verts = new VertexPositionTexture[4];
				// Vertices go around the square in order, so the fan forms triangles 0-1-2 and
				// 0-2-3, which together cover the square.
				verts[0] = new VertexPositionTexture(
					Vector3.Transform(new Vector3(0.0f + 0, 0.0f + 0, 0), orthoProjection),
					new Vector2(0, 0));
				verts[1] = new VertexPositionTexture(
					Vector3.Transform(new Vector3(0.0f + 0, 1.0f - 0 + 0, 0), orthoProjection),
					new Vector2(0, 1));
				verts[2] = new VertexPositionTexture(
					Vector3.Transform(new Vector3(1.0f - 0 , 1.0f - 0 + 0, 0), orthoProjection),
					new Vector2(1, 1));
				verts[3] = new VertexPositionTexture(
					Vector3.Transform(new Vector3(1.0f - 0, 0.0f + 0, 0), orthoProjection),
					new Vector2(1, 0));


				vb = new VertexBuffer(ExGraphics.Instance.GraphicsDevice,
					VertexPositionTexture.SizeInBytes * verts.Length, BufferUsage.WriteOnly);
				vb.SetData<VertexPositionTexture>(verts);
			}

			// Depth testing and writing are turned off so the quad fills every pixel without
			// touching depth; the cached bits are updated too, so the next SetRenderState switches
			// them back on for a node that needs them.
			graphicsDevice.RenderState.DepthBufferEnable = false;
			graphicsDevice.RenderState.DepthBufferWriteEnable = false;
			SetCurrentRenderState(ExRenderState.DepthBufferEnable, false);
			SetCurrentRenderState(ExRenderState.DepthBufferWriteEnable, false);
			// The shader gets the fill value through its ClearValue parameter.
			clearFX.Parameters["ClearValue"].SetValue(clearValue);
			clearFX.Begin();
			clearFX.CurrentTechnique.Passes[0].Begin();
			graphicsDevice.VertexDeclaration = vertexDecl;
			graphicsDevice.Vertices[0].SetSource(vb, 0, VertexPositionTexture.SizeInBytes);
			// Two fan primitives need exactly the four vertices in the buffer.
			graphicsDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
			clearFX.CurrentTechnique.Passes[0].End();
			clearFX.End();

		}

		/// <summary>
		/// 设置当前的XNA的渲染目标
		/// </summary>
		/// <param name="renderTargetIndex">要替换的渲染目标的索引，如果renderTarget 不为空，则使用该参数</param>
		/// <param name="renderTarget">要替换的渲染目标</param>
		public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
		{
			// Binds the surface to the device slot at renderTargetIndex.
			graphicsDevice.SetRenderTarget(renderTargetIndex, renderTarget);
		}

		public Texture2D CreateTexture(int width, int height)
		{
			// A level count of 0 with AutoGenerateMipMap asks for the full mip chain; for example,
			// 256x256 gives 9 levels.
			return new Texture2D(graphicsDevice, width, height, 0, TextureUsage.AutoGenerateMipMap, SurfaceFormat.Color);
		}
		#endregion // 更新图形引擎

		#region 设置当前渲染机
		
		/// <summary>
		/// 设置XNA渲染上下文的显示区域
		/// </summary>
		/// <param name="viewport">显示区域</param>
		public void SetViewport(ref Viewport viewport)
		{
			// 获得当前图形设备的视口
			Viewport currentViewport = graphicsDevice.Viewport;
			// 如果发生改变，设置图形设备的视口
			if(currentViewport.Width != viewport.Width
				|| graphicsDevice.Viewport.Height != viewport.Height
				|| currentViewport.X != viewport.X
				|| currentViewport.Y != viewport.Y
				|| currentViewport.MinDepth != viewport.MinDepth
				|| currentViewport.MaxDepth != viewport.MaxDepth)
				graphicsDevice.Viewport = viewport;
		}
		#endregion // 设置当前渲染机

		# region 其他相关设置操作
		
		/// <summary>
		/// Always passes fullscreen false, so a size change through this method leaves the game
		/// windowed.
		/// </summary>
		public void OnWindowSizeChanged(int width, int height)
		{
			UpdateGraphicsBuffer(width, height, false);
		}

		/// <summary>
		/// 建立GraphicsDevice
		/// </summary>
		public void PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
		{
			// When an adapter whose description contains the marker text is present, the device is
			// created on it with the Reference device type; the loop stops at the first match, and
			// with no match the default settings are kept.
			foreach(GraphicsAdapter adapter in GraphicsAdapter.Adapters)
			{
				if(adapter.Description.Contains("NVIDIA PerfHUD"))
				{
					e.GraphicsDeviceInformation.Adapter = adapter;
					e.GraphicsDeviceInformation.DeviceType = DeviceType.Reference;
					break;
				}
			}
		}
		# endregion //　其他相关设置操作

		#region 渲染状态设置

		/// <summary>
		/// Sets or clears the given bits in the cached state; with A|B cached, disabling B leaves
		/// A.
		/// </summary>
		private void SetCurrentRenderState(ExRenderState renderStateBit, bool enable)
		{
			if(enable)
				this.currentRenderState |= renderStateBit;
			else
				this.currentRenderState &= ~renderStateBit;
		}

		private bool TestCurrentRenderState(ExRenderState renderStateBit)
		{
			// True if any of the given bits is set, so with a combined mask one set bit is enough.
			return (currentRenderState & renderStateBit) != 0;
		}

		/// <summary>
		/// Each block compares the node's wish with the cached state and writes to the device only
		/// on a difference, so consecutive nodes with equal state cause no device writes.
		/// </summary>
		public void SetRenderState(ExRenderNode renderNode)
		{
			// Blend
			bool enabled = renderNode.TestRenderState(ExRenderState.AlphaBlendEnable);
			if(TestCurrentRenderState(ExRenderState.AlphaBlendEnable) != enabled)
			{
				renderState.AlphaBlendEnable = enabled;
				SetCurrentRenderState(ExRenderState.AlphaBlendEnable, enabled);
			}
			// Blend operands are compared only while blending is on; while it is off, the device
			// keeps the values last written.
			if(enabled)
			{
				if(currentBlendFunction != renderNode.BlendFunction)
					renderState.BlendFunction = currentBlendFunction = renderNode.BlendFunction;
				if(currentSourceBlend != renderNode.SourceBlend)
					renderState.SourceBlend = currentSourceBlend = renderNode.SourceBlend;
				if(currentDestinationBlend != renderNode.DestinationBlend)
					renderState.DestinationBlend = currentDestinationBlend = renderNode.DestinationBlend;
			}

			// AlphaTest
			enabled = renderNode.TestRenderState(ExRenderState.AlphaTestEnable);
			if(TestCurrentRenderState(ExRenderState.AlphaTestEnable) != enabled)
			{
				renderState.AlphaTestEnable = enabled;
				SetCurrentRenderState(ExRenderState.AlphaTestEnable, enabled);
			}
			if(enabled)
			{
				if(currentAlphaFunction != renderNode.AlphaFunction)
					renderState.AlphaFunction = currentAlphaFunction = renderNode.AlphaFunction;
					// This check runs whenever alpha testing is enabled, separately from the
					// AlphaFunction check above.
					if(currentReferenceAlpha != renderNode.ReferenceAlpha)
						renderState.ReferenceAlpha = currentReferenceAlpha = renderNode.ReferenceAlpha;
			}

			// DepthBuffer
			enabled = renderNode.TestRenderState(ExRenderState.DepthBufferEnable);
			if(TestCurrentRenderState(ExRenderState.DepthBufferEnable) != enabled)
			{
				renderState.DepthBufferEnable = enabled;
				SetCurrentRenderState(ExRenderState.DepthBufferEnable, enabled);
			}

			// DepthBufferWrite
			enabled = renderNode.TestRenderState(ExRenderState.DepthBufferWriteEnable);
			if(TestCurrentRenderState(ExRenderState.DepthBufferWriteEnable) != enabled)
			{
				renderState.DepthBufferWriteEnable = enabled;
				SetCurrentRenderState(ExRenderState.DepthBufferWriteEnable, enabled);
			}

			// PointSprite
			enabled = renderNode.TestRenderState(ExRenderState.PointSpriteEnable);
			if(TestCurrentRenderState(ExRenderState.PointSpriteEnable) != enabled)
			{
				renderState.PointSpriteEnable = enabled;
				SetCurrentRenderState(ExRenderState.PointSpriteEnable, enabled);
				// PointSizeMax is written only when point sprites switch from off to on, so a
				// later node with a different PointSpriteMax does not change it while sprites stay
				// on.
				if(enabled)
					renderState.PointSizeMax = renderNode.PointSpriteMax;
			}

			// CullMode
			enabled = renderNode.TestRenderState(ExRenderState.DoubleSided);
			// Cull mode is derived from three bits. DoubleSided forces None; otherwise the
			// clockwise bit, then the counter-clockwise bit, chooses the culled face, and with
			// neither set nothing is culled.
			bool enabled1 = TestCurrentRenderState(ExRenderState.DoubleSided);
			// Three cases: DoubleSided changed, which means None or recomputing from the node's
			// cull bits; unchanged and off, which compares the two cull bits; unchanged and on,
			// which needs no write. Example: cached DoubleSided and a node with only
			// CullClockwiseFace set takes the first branch and gets CullClockwiseFace.
			if(enabled1 != enabled)
			{
				SetCurrentRenderState(ExRenderState.DoubleSided, enabled);
				if(enabled)
				{
					renderState.CullMode = CullMode.None;
				}
				else
				{
					SetCurrentRenderState(ExRenderState.CullCounterClockwiseFace, renderNode.TestRenderState(ExRenderState.CullCounterClockwiseFace));
					SetCurrentRenderState(ExRenderState.CullClockwiseFace, renderNode.TestRenderState(ExRenderState.CullClockwiseFace));
					renderState.CullMode = GetCullMode(renderNode);
				}
			}
			else if(!enabled)
			{
				enabled = renderNode.TestRenderState(ExRenderState.CullCounterClockwiseFace);
				bool clockwise = renderNode.TestRenderState(ExRenderState.CullClockwiseFace);
				// A write is needed only when one of the two cull bits differs from the cache;
				// both bits are then copied before the mode is recomputed.
				if(TestCurrentRenderState(ExRenderState.CullCounterClockwiseFace) != enabled || TestCurrentRenderState(ExRenderState.CullClockwiseFace) != clockwise)
				{
					SetCurrentRenderState(ExRenderState.CullCounterClockwiseFace, enabled);
					SetCurrentRenderState(ExRenderState.CullClockwiseFace, clockwise);
					renderState.CullMode = GetCullMode(renderNode);
				}
			}
		}

		/// <summary>
		/// The clockwise bit is tested first, so a node with both cull bits set gets
		/// CullClockwiseFace, and one with neither gets None.
		/// </summary>
		private static CullMode GetCullMode(ExRenderNode renderNode)
		{
			if(renderNode.TestRenderState(ExRenderState.CullClockwiseFace))
				return CullMode.CullClockwiseFace;
			if(renderNode.TestRenderState(ExRenderState.CullCounterClockwiseFace))
				return CullMode.CullCounterClockwiseFace;
			return CullMode.None;
		}

		public void ResetRenderState()
		{
			// Afterwards the cache and the device must describe the same state, because
			// SetRenderState trusts the cache when it skips writes.
			currentRenderState = ExRenderState.Default;
			currentBlendFunction = BlendFunction.Add;
			currentSourceBlend = Blend.One;
			currentDestinationBlend = Blend.Zero;
			currentAlphaFunction = CompareFunction.Always;
			currentReferenceAlpha = 0;
			renderState.DepthBufferWriteEnable = true;
			renderState.DepthBufferEnable = true;
			renderState.AlphaTestEnable = false; 
			renderState.AlphaBlendEnable = false;
			renderState.PointSpriteEnable = false;
			renderState.CullMode = CullMode.CullCounterClockwiseFace;
			renderState.BlendFunction = currentBlendFunction;
			renderState.SourceBlend = currentSourceBlend;
			renderState.DestinationBlend = currentDestinationBlend;
			renderState.AlphaFunction = currentAlphaFunction;
			renderState.ReferenceAlpha = currentReferenceAlpha;
			// Wrap addressing on sampler 0 is also part of the reset state.
			graphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
			graphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
		}
		#endregion // 渲染状态设置
		
		#region 渲染目的地相关操作

		/// <summary>
		/// 确保BackBuffer对象
		/// </summary>
		public void ValidateBackBuffer()
		{
			// Creates the "BackBuffer" target once, matching the current back buffer's width,
			// height and format with a single mip level; a target already registered under that
			// name is kept as it is, whatever its size.
			ExRenderTarget backBuffer = GetRenderTarget("BackBuffer");
			if(backBuffer == null)
			{
				PresentationParameters pp = graphicsDevice.PresentationParameters;
				RenderTarget2D renderTarget = new RenderTarget2D(graphicsDevice, pp.BackBufferWidth,
					pp.BackBufferHeight, 1, pp.BackBufferFormat);
				backBuffer = new ExRenderTexture("BackBuffer", 0, renderTarget);
				AddRenderTarget(backBuffer);
			}
		}
		#endregion // 渲染目的地相关操作

		#region 弃用
		
		private void UpdateDepthBufferOnWindowSizeChanged(int width, int height)
		{
			throw new Exception("Update Depth Buffer On Window Size Changed is not implemented yet!");
		}

		private void UpdateBackBufferOnWindowSizeChanged(int width, int height)
		{
			throw new Exception("Update Back Buffer On Window Size Changed is not implemented yet!");
		}

		#endregion // 弃用

		# endregion // 方法
	}
}
