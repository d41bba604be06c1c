/*
 * Draws an outline around objects on a chosen layer as an HDRP custom pass. Setup creates a
 * full-screen material from the Hidden/Outline shader, a camera-sized color buffer and the shader
 * tags to draw with. Execute first renders the layer's objects with their own shaders into that
 * buffer, then runs the material over the camera color with the outline color, the buffer and the
 * threshold bound. Cleanup frees the material and the buffer. The static Enabled property switches
 * the most recently constructed instance on or off.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace Oblelin.PPSelection
{
	public class Outline : CustomPass
	{
		/// <summary>
		/// Property IDs are looked up once, so Execute binds values without string lookups.
		/// </summary>
		private readonly int OUTLINE_COLOR = Shader.PropertyToID("_OutlineColor");
		private readonly int OUTLINE_BUFFER = Shader.PropertyToID("_OutlineBuffer");
		private readonly int THRESHOLD = Shader.PropertyToID("_Threshold");

		/// <summary>
		/// Acts on s_instance, so when there are several Outline passes only the last one
		/// constructed is affected.
		/// </summary>
		public static bool Enabled
		{
			get => s_instance.enabled;
			set => s_instance.enabled = value;
		}

		[SerializeField] private LayerMask m_outlineLayer = 0;
		[SerializeField, ColorUsage(false, true)] private Color m_outlineColor = Color.black;

		[SerializeField] private float m_threshold = 1f;

		[HideInInspector, SerializeField]
		private Shader outlineShader;

		private static Outline s_instance;

		private Material m_fullscreenOutline;
		private RTHandle m_outlineBuffer;

		private ShaderTagId[] m_shaderTags;

		public Outline()
		{
			s_instance = this;
		}

		protected override void Setup(ScriptableRenderContext renderContext, CommandBuffer cmd)
		{
			outlineShader = Shader.Find("Hidden/Outline");
			m_fullscreenOutline = CoreUtils.CreateEngineMaterial(outlineShader);

			// Vector2.one scales the buffer to the full camera size, and the TextureXR slices and
			// dimension match the current XR setup.
			m_outlineBuffer = RTHandles.Alloc(Vector2.one, TextureXR.slices,
				dimension: TextureXR.dimension,
				colorFormat: GraphicsFormat.B10G11R11_UFloatPack32,
				useDynamicScale: true,
				name: "Outline Buffer"
			);

			m_shaderTags = new ShaderTagId[]
			{
				new ShaderTagId("Forward"),
				new ShaderTagId("ForwardOnly"),
				new ShaderTagId("SRPDefaultUnlit"),
				new ShaderTagId("FirstPass")
			};
		}

		protected override void Execute(CustomPassContext customPassContext)
		{
			ScriptableRenderContext renderContext = customPassContext.renderContext;
			CommandBuffer cmd = customPassContext.cmd;
			HDCamera hdCamera = customPassContext.hdCamera;
			var cullingResults = customPassContext.cullingResults;

			// Clearing to zero each frame drops what was drawn into the buffer in the previous
			// frame.
			CoreUtils.SetRenderTarget(cmd, m_outlineBuffer, ClearFlag.Color);

			var rendererListDesc = new RendererListDesc(m_shaderTags, cullingResults, hdCamera.camera)
			{
				rendererConfiguration = PerObjectData.None,
				renderQueueRange = RenderQueueRange.all,
				sortingCriteria = SortingCriteria.BackToFront,
				excludeObjectMotionVectors = false,
				layerMask = m_outlineLayer,
				stateBlock = new RenderStateBlock(RenderStateMask.Depth)
				{
					depthState = new DepthState(true, CompareFunction.LessEqual)
				}
			};

			CoreUtils.DrawRendererList(renderContext, cmd, RendererList.Create(rendererListDesc));

			var props = new MaterialPropertyBlock();
			props.SetColor(OUTLINE_COLOR, m_outlineColor);
			props.SetTexture(OUTLINE_BUFFER, m_outlineBuffer);
			// The inspector value is scaled by one hundredth and kept above zero: the default 1
			// gives 0.01, and 0 gives 0.000001.
			props.SetFloat(THRESHOLD, Mathf.Max(0.000001f, m_threshold * 0.01f));

			var cameraColorBuffer = customPassContext.cameraColorBuffer;
			CoreUtils.DrawFullScreen(cmd, m_fullscreenOutline, cameraColorBuffer, props, 0);
		}

		protected override void Cleanup()
		{
			CoreUtils.Destroy(m_fullscreenOutline);
			m_outlineBuffer.Release();
		}
	}
}
