// Stand-in for Unity, HDRP 10, the Input System and Unity.Collections, not Unity: it renders nothing, holds only the
// members that are called and does on the CPU the work that the scripts pass through.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Object
	{
		// Counts down from -1, as Unity does at run time.
		private static int s_lastId;
		private readonly int m_id = --s_lastId;
		public string name;
		public int GetInstanceID() => m_id;
		/// <summary>
		/// Removes a component at once and calls only its OnDisable, while Unity destroys at the
		/// end of the frame, also calls OnDestroy and makes the object compare equal to null; a
		/// GameObject passed here is left in place, where Unity would destroy it.
		/// </summary>
		public static void Destroy(Object obj) => (obj as Component)?.gameObject.RemoveComponent((Component)obj);
	}

	public class GameObject : Object
	{
		private readonly List<Component> m_components = new();
		public int layer;
		public Transform transform { get; }
		public GameObject(string name) { this.name = name; transform = new Transform { gameObject = this }; }

		/// <summary>
		/// Calls Awake and OnEnable but never Start, which Unity calls by itself before the first
		/// Update, so callers send Start themselves.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			m_components.Add(component);
			Call(component, "Awake");
			Call(component, "OnEnable");
			return component;
		}

		// Goes over a copy, because a component may destroy itself in the call.
		public void SendMessage(string methodName) { foreach (Component component in m_components.ToArray()) Call(component, methodName); }
		internal IEnumerable<T> Components<T>() => m_components.OfType<T>();
		internal void RemoveComponent(Component component) { if (m_components.Remove(component)) Call(component, "OnDisable"); }
		private static void Call(Component component, string methodName) =>
			component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponentInParent<T>() => gameObject.Components<T>().FirstOrDefault() ?? (transform.parent == null ? default : transform.parent.GetComponentInParent<T>());
		public T[] GetComponentsInChildren<T>() => transform.SelfAndDescendants().SelectMany(t => t.gameObject.Components<T>()).ToArray();
	}

	public class Transform : Component
	{
		private readonly List<Transform> m_children = new();
		public Transform parent { get; private set; }
		public void SetParent(Transform newParent) { parent?.m_children.Remove(this); parent = newParent; newParent?.m_children.Add(this); }
		public IEnumerator GetEnumerator() => m_children.GetEnumerator();
		internal IEnumerable<Transform> SelfAndDescendants() => m_children.SelectMany(child => child.SelfAndDescendants()).Prepend(this);
	}

	public class MonoBehaviour : Component { }
	public class Camera : Component { }

	public class Renderer : Component
	{
		private Dictionary<int, object> m_values = new();
		public void SetPropertyBlock(MaterialPropertyBlock properties) => m_values = new(properties.m_values);
		public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.m_values = new(m_values);
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, int> s_ids = new();
		public static int PropertyToID(string name) => s_ids.TryGetValue(name, out int id) ? id : s_ids[name] = s_ids.Count + 1;
		// Finds only a .shader file of the project, copied beside the build output.
		public static Shader Find(string name) => Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories)
			.Any(file => File.ReadAllText(file).StartsWith($"Shader \"{name}\"")) ? new Shader { name = name } : null;
	}

	public class Material : Object { public Shader shader { get; } public Material(Shader shader) => this.shader = shader; }

	public class MaterialPropertyBlock
	{
		internal Dictionary<int, object> m_values = new();
		public void SetColor(int nameID, Color value) => m_values[nameID] = value;
		public void SetVector(int nameID, Vector4 value) => m_values[nameID] = value;
		public void SetTexture(int nameID, RenderTexture value) => m_values[nameID] = value;
		public void SetFloat(int nameID, float value) => m_values[nameID] = value;
		/// <summary>
		/// An unset colour, texture or float throws here, where Unity's property block gives a
		/// default value.
		/// </summary>
		public Color GetColor(int nameID) => (Color)m_values[nameID];
		public RenderTexture GetTexture(int nameID) => (RenderTexture)m_values[nameID];
		public float GetFloat(int nameID) => (float)m_values[nameID];
		// An unset vector reads as zero, as in Unity.
		public Vector4 GetVector(int nameID) => m_values.TryGetValue(nameID, out object value) ? (Vector4)value : default;
	}

	// Holds its pixels on the CPU: four bytes a pixel, RGBA, bottom row first.
	public class RenderTexture : Object
	{
		public int width { get; }
		public int height { get; }
		public readonly byte[] pixels;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; pixels = new byte[width * height * 4]; }
	}

	public static class Graphics
	{
		/// <summary>
		/// Runs only the readback callbacks, and at once, while Unity executes every command and
		/// delivers async readback results later.
		/// </summary>
		public static void ExecuteCommandBuffer(CommandBuffer buffer) { foreach (Action readback in buffer.commands.OfType<Action>()) readback(); }
	}

	public record struct Color(float r, float g, float b, float a)
	{
		public static Color black => new(0, 0, 0, 1);
		public static implicit operator Vector4(Color c) => new(c.r, c.g, c.b, c.a);
		public static implicit operator Color32(Color c) => new(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
		private static byte ToByte(float channel) => (byte)MathF.Round(Math.Clamp(channel, 0f, 1f) * 255f);
	}

	public record struct Color32(byte r, byte g, byte b, byte a);
	public record struct Vector2(float x, float y) { public static Vector2 one => new(1, 1); }
	public record struct Vector4(float x, float y, float z, float w);

	public record struct LayerMask(int value) { public static implicit operator LayerMask(int value) => new(value); }

	/// <summary>
	/// These are settable here, unlike Unity's read-only Screen.width and Screen.height.
	/// </summary>
	public static class Screen { public static int width { get; set; } public static int height { get; set; } }
	public static class Mathf { public static float Max(float a, float b) => Math.Max(a, b); }
	public class SerializeField : Attribute { }
	public class HideInInspector : Attribute { }
	public class ColorUsageAttribute : Attribute { public ColorUsageAttribute(bool showAlpha, bool hdr) { } }
}

namespace UnityEngine.InputSystem
{
	public class Mouse { public static Mouse current { get; } = new(); public Vector2Control position { get; } = new(); }

	/// <summary>
	/// This is a plain settable field here, while in Unity the control's value comes from device
	/// input.
	/// </summary>
	public class Vector2Control { public Vector2 value; public Vector2 ReadValue() => value; }
}

namespace Unity.Collections
{
	public record struct NativeArray<T>(T[] items) where T : struct { public T this[int index] => items[index]; }
}

namespace UnityEngine.Rendering
{
	public struct ScriptableRenderContext { }
	public struct CullingResults { }
	public struct RenderQueueRange { public static RenderQueueRange all => default; }
	public record struct ShaderTagId(string name);
	public record struct DepthState(bool writeEnabled, CompareFunction compareFunction);
	public record struct RenderStateBlock(RenderStateMask mask) { public DepthState depthState { get; set; } }
	public enum PerObjectData { None }
	public enum SortingCriteria { BackToFront }
	public enum RenderStateMask { Depth }
	public enum CompareFunction { LessEqual }
	public enum TextureDimension { Tex2D }
	[Flags] public enum ClearFlag { None, Color, Depth }
	public record FullScreenDraw(Material material, RenderTexture target, MaterialPropertyBlock properties, int pass);

	public class CommandBuffer
	{
		// Targets as (texture, clear flags), renderer lists, full-screen draws, readbacks as Actions.
		public readonly List<object> commands = new();
		public void Clear() => commands.Clear();

		// Reads one pixel when the buffer is executed.
		public void RequestAsyncReadback(RenderTexture src, int mipIndex, int x, int width, int y, int height, int z, int depth, Action<AsyncGPUReadbackRequest> callback) =>
			commands.Add((Action)(() => callback(new(x < 0 || y < 0 || x >= src.width || y >= src.height ? null : src.pixels[((y * src.width + x) * 4)..][..4]))));
	}

	public record struct AsyncGPUReadbackRequest(byte[] data)
	{
		public bool hasError => data == null;
		public NativeArray<T> GetData<T>() where T : struct => new((T[])(object)data);
	}

	public class RTHandle
	{
		public RenderTexture rt;
		public void Release() => rt = null;
		public static implicit operator RenderTexture(RTHandle handle) => handle?.rt;
	}

	public static class RTHandles
	{
		public static RTHandle Alloc(Vector2 scaleFactor, int slices, TextureDimension dimension, GraphicsFormat colorFormat, bool useDynamicScale, string name) =>
			new() { rt = new((int)(scaleFactor.x * Screen.width), (int)(scaleFactor.y * Screen.height), 0) };
	}

	public static class TextureXR { public static int slices => 1; public static TextureDimension dimension => 0; }

	public static class CoreUtils
	{
		public static Material CreateEngineMaterial(Shader shader) => shader == null ? null : new(shader);
		public static void Destroy(Object obj) => Object.Destroy(obj);
		public static void DrawRendererList(ScriptableRenderContext renderContext, CommandBuffer cmd, RendererList rendererList) => cmd.commands.Add(rendererList);
		public static void DrawFullScreen(CommandBuffer cmd, Material material, RenderTexture colorBuffer, MaterialPropertyBlock properties, int shaderPassId) =>
			cmd.commands.Add(new FullScreenDraw(material, colorBuffer, properties, shaderPassId));

		// Clears at once.
		public static void SetRenderTarget(CommandBuffer cmd, RenderTexture target, ClearFlag clearFlag)
		{
			if (clearFlag.HasFlag(ClearFlag.Color)) Array.Clear(target.pixels);
			cmd.commands.Add((target, clearFlag));
		}
	}
}

namespace UnityEngine.Experimental.Rendering
{
	public enum GraphicsFormat { B10G11R11_UFloatPack32 }
	public record RendererList(RendererListDesc desc) { public static RendererList Create(RendererListDesc desc) => new(desc); }

	public class RendererListDesc
	{
		public RendererListDesc(ShaderTagId[] passNames, CullingResults cullingResults, Camera camera) { }
		public PerObjectData rendererConfiguration; public RenderQueueRange renderQueueRange; public SortingCriteria sortingCriteria;
		public bool excludeObjectMotionVectors; public LayerMask layerMask; public Material overrideMaterial; public RenderStateBlock stateBlock;
	}
}

namespace UnityEngine.Rendering.HighDefinition
{
	public class HDCamera { public Camera camera; }

	public struct CustomPassContext
	{
		public ScriptableRenderContext renderContext; public CommandBuffer cmd; public HDCamera hdCamera; public CullingResults cullingResults;
		public RTHandle cameraColorBuffer;
	}

	// Keeps HDRP's order for the caller that plays the render loop.
	public abstract class CustomPass
	{
		public bool enabled = true;
		private bool m_isSetup;
		protected abstract void Setup(ScriptableRenderContext renderContext, CommandBuffer cmd);
		protected abstract void Execute(CustomPassContext customPassContext);
		protected abstract void Cleanup();

		public void ExecuteFrame(CustomPassContext context)
		{
			if (enabled)
			{
				if (!m_isSetup) Setup(context.renderContext, context.cmd);
				m_isSetup = true;
				Execute(context);
			}
		}

		public void CleanupPass() { if (m_isSetup) Cleanup(); m_isSetup = false; }
	}
}
