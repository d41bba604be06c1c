/*
 * Maps the pixel under the mouse to a SelectableObject and tracks which one is hovered. Objects
 * register under their color. Each frame, Update requests an asynchronous GPU read of one pixel of
 * m_texture, and Callback looks up the returned color, ending hover on the old object before
 * starting it on the new one. Entries are weak references, so the map does not keep objects alive.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace Oblelin.PPSelection
{
	public class SelectionTracker : MonoBehaviour
	{
		public static SelectableObject HoverObject => s_hoverObject;
		
		private static Dictionary<Color32, WeakReference<SelectableObject>> s_objectsMap = new Dictionary<Color32, WeakReference<SelectableObject>>();
		private static SelectableObject s_hoverObject;
		private static LayerMask s_originalLayer;
		
		[SerializeField] RenderTexture m_texture;
		private CommandBuffer m_buffer;

		public static void RegisterObject(Color color, SelectableObject target)
		{
			// Dictionary.Add throws if another enabled object already uses the same color.
			s_objectsMap.Add(color, new WeakReference<SelectableObject>(target));
		}
		
		public static void UnregisterObject(Color color)
		{
			// Ending hover here keeps s_hoverObject from pointing at an object that is no longer
			// registered.
			if (s_objectsMap[color].TryGetTarget(out SelectableObject target) && s_hoverObject == target)
			{
				s_hoverObject.HoverEnded();
				s_hoverObject = null;
			}

			s_objectsMap.Remove(color);
		}
		
		void Start()
		{
			m_buffer = new CommandBuffer();
		}

		void Update()
		{
			Vector2 mousePosition = Mouse.current.position.ReadValue();

			// Normalizing lets a screen position address a texture of another size: x 960 on a
			// 1920-wide screen gives 0.5, which is pixel 256 of a 512-wide texture.
			mousePosition.x /= Screen.width;
			mousePosition.y /= Screen.height;
			
			if (mousePosition.x < 0 || mousePosition.x >= 1 || mousePosition.y < 0 || mousePosition.y >= 1)
			{
				return;
			}
			
			m_buffer.Clear();
			
			m_buffer.RequestAsyncReadback(m_texture, 0, (int)(mousePosition.x * m_texture.width), 1, (int)(mousePosition.y * m_texture.height), 1, 0, 1, Callback);
			Graphics.ExecuteCommandBuffer(m_buffer);
		}

		private void Callback(AsyncGPUReadbackRequest request)
		{
			if (request.hasError)
			{
				return;
			}

			NativeArray<byte> values = request.GetData<byte>();
			// The four bytes are read as r, g, b and a, the same order SelectableObject packs its
			// ID in; a color found in no entry ends any hover.
			Color color = new Color(values[0] / 255f, values[1] / 255f, values[2] / 255f, values[3] / 255f);
			
			if (s_objectsMap.ContainsKey(color) && s_objectsMap[color].TryGetTarget(out SelectableObject target))
			{
				if (s_hoverObject != target)
				{
					s_hoverObject?.HoverEnded();
					s_hoverObject = target;
					s_hoverObject.HoverStarted();
				}

				return;
			}

			if (s_hoverObject != null)
			{
				s_hoverObject.HoverEnded();
				s_hoverObject = null;
			}
		}

		private void ApplyLayer(GameObject obj, int layer)
		{
			obj.layer = layer;

			foreach (Transform child in obj.transform)
			{
				ApplyLayer(child.gameObject, layer);
			}
		}
	}
}
