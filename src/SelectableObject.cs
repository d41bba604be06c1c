/*
 * Gives each selectable object a color built from its instance ID. While the object is enabled, it
 * is registered with SelectionTracker under that color. It raises OnSelected when hover starts and
 * OnUnselected when hover ends.
 */
using System;
using UnityEngine;

namespace Oblelin.PPSelection
{
	public class SelectableObject : MonoBehaviour
	{
		public Color Color => m_color;

		private Color m_color;

		public Action OnSelected;
		public Action OnUnselected;

		protected void InvokeOnSelected()
		{
			OnSelected?.Invoke();
		}

		protected void InvokeOnUnselected()
		{
			OnUnselected?.Invoke();
		}

		public virtual void HoverStarted()
		{
			InvokeOnSelected();
		}

		public virtual void HoverEnded()
		{
			InvokeOnUnselected();
		}
		
		void Awake()
		{
			int instanceID = GetInstanceID();
			const float DIVIDER = 1f / 255f;

			// Each byte of the ID, lowest first, becomes r, g, b and a; ID 258 (0x102) gives r
			// 2/255, g 1/255, b 0 and a 0.
			m_color = new Color(((instanceID >> 0) & 0xff) * DIVIDER, ((instanceID >> 8) & 0xff) * DIVIDER, ((instanceID >> 16) & 0xff) * DIVIDER, ((instanceID >> 24) & 0xff) * DIVIDER);
		}

		protected virtual void OnEnable()
		{
			SelectionTracker.RegisterObject(m_color, this);
		}

		protected virtual void OnDisable()
		{
			SelectionTracker.UnregisterObject(m_color);
		}
	}
}
