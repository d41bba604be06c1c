/*
 * Renders the objects on m_layer into the m_buffer RenderTexture as an HDRP custom pass. Each
 * object is drawn with one override material from the Hidden/ObjectId shader instead of its own.
 * Setup builds the shader tags and the material, Execute clears the target and draws, and Cleanup
 * destroys the material.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Experimental.Rendering;

namespace Oblelin.PPSelection
{
	public class SelectionPass : CustomPass
	{
		[SerializeField] private LayerMask m_layer;
		[SerializeField] private RenderTexture m_buffer;
		[HideInInspector, SerializeField] private Shader m_shader;

		private Material m_material;
		
		ShaderTagId[] m_shaderTags;

		protected override void Setup(ScriptableRenderContext renderContext, CommandBuffer cmd)
		{
			m_shaderTags = new ShaderTagId[]
			{
				new ShaderTagId("Forward"),
				new ShaderTagId("ForwardOnly"),
				new ShaderTagId("SRPDefaultUnlit"),
				new ShaderTagId("FirstPass")
			};
			m_shader = Shader.Find("Hidden/ObjectId");
			m_material = new Material(m_shader);
		}

		protected override void Execute( CustomPassContext customPassContext)
		{
			ScriptableRenderContext renderContext = customPassContext.renderContext;
			CommandBuffer cmd = customPassContext.cmd;
			HDCamera hdCamera = customPassContext.hdCamera;
			var cullingResults = customPassContext.cullingResults;
			
			// Depth writes with a LessEqual test keep only the nearest object's output at each
			// pixel, so the buffer holds the frontmost object on the layer.
			var rendererListDesc = new RendererListDesc(m_shaderTags, cullingResults, hdCamera.camera)
			{
				rendererConfiguration = PerObjectData.None,
				renderQueueRange = RenderQueueRange.all,
				sortingCriteria = SortingCriteria.BackToFront,
				excludeObjectMotionVectors = false,
				layerMask = m_layer,
				overrideMaterial = m_material,
				stateBlock = new RenderStateBlock(RenderStateMask.Depth)
				{
					depthState = new DepthState(true, CompareFunction.LessEqual)
				}
			};
			
			// Depth is cleared along with color because objects are depth-tested against this
			// target's own depth, not the camera's.
			CoreUtils.SetRenderTarget(cmd, m_buffer, ClearFlag.Color | ClearFlag.Depth);
			CoreUtils.DrawRendererList(renderContext, cmd, RendererList.Create(rendererListDesc));
		}

		protected override void Cleanup()
		{
			CoreUtils.Destroy(m_material);
		}
	}
}
