/*
 * Copies the color of the nearest SelectableObject in its parents into the _ObjectId property of
 * every child Renderer, then removes itself, so it does its work once, at Start.
 */
using UnityEngine;

namespace Oblelin.PPSelection
{
	public class SelectableRenderersProvider : MonoBehaviour
	{
		private static readonly int OBJECT_ID_PROPERTY = Shader.PropertyToID("_ObjectId");

		private SelectableObject m_selectableObject;
		private Renderer[] m_renderers;

		private void Start()
		{
			m_selectableObject = GetComponentInParent<SelectableObject>();
			if (m_selectableObject == null)
			{
				Destroy(this);
				return;
			}

			m_renderers = GetComponentsInChildren<Renderer>();
			var materialBlock = new MaterialPropertyBlock();
			materialBlock.SetVector(OBJECT_ID_PROPERTY, m_selectableObject.Color);
			foreach (Renderer renderer in m_renderers)
			{
				// SetPropertyBlock replaces any block already set on the renderer.
				renderer.SetPropertyBlock(materialBlock);
			}

			Destroy(this);
		}
	}
}
