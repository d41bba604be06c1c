/*
 * Tests the selection scripts against the engine stubs: hover and its events, the colour a
 * selectable takes from its instance id, the provider that writes that colour into renderers, and
 * the commands each custom pass records. xUnit makes a new instance for each test, so each test
 * gets its own 10 by 10 texture and tracker, which the constructor wires in and starts. Point
 * plays the GPU's part by writing a colour under the mouse and sending Update, and each Selectable
 * logs its events into m_events as name+ and name-.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

// The tracker's map, the hovered object, the mouse and the screen are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Oblelin.PPSelection.Tests
{
	public class SelectionTests
	{
		/// <summary>
		/// At the 100 by 100 screen set below, each texel covers ten by ten screen pixels.
		/// </summary>
		private readonly RenderTexture m_texture = new RenderTexture(10, 10, 0);
		private readonly SelectionTracker m_tracker = new GameObject("tracker").AddComponent<SelectionTracker>();
		private string m_events = "";

		public SelectionTests()
		{
			Screen.width = Screen.height = 100;
			Set(m_tracker, "m_texture", m_texture);
			// Start is sent after m_texture is set, because the stub's AddComponent never calls
			// Start.
			m_tracker.gameObject.SendMessage("Start");
		}

		[Fact]
		public void HoverFollowsTheIdUnderTheMouse()
		{
			SelectableObject first = Selectable("first"), second = Selectable("second");
			Point(first.Color, 55);
			// The same pixel gets a new colour, so the log gains first- and second+.
			Point(second.Color, 55);
			// Off screen the frame is skipped, though the pixel it would read holds no object.
			Point(default, -5);
			Assert.Same(second, SelectionTracker.HoverObject);
			// A default pixel under the mouse drops second, which gives the closing second-.
			Point(default, 55);
			Assert.Equal("first+ first- second+ second- ", m_events);
		}

		[Fact]
		public void SelectableKeysItsInstanceIdAndEndsItsHoverWhenDisabled()
		{
			SelectableObject selectable = Selectable("object");
			int id = selectable.GetInstanceID();
			// The colour holds the id's bytes, lowest first, so an id of -3 gives 253, 255, 255,
			// 255.
			Assert.Equal(new Color32((byte)id, (byte)(id >> 8), (byte)(id >> 16), (byte)(id >> 24)), (Color32)selectable.Color);
			Point(selectable.Color, 5);
			// Destroy runs OnDisable, which must log object- and end the hover.
			UnityEngine.Object.Destroy(selectable);
			// Its colour no longer hovers anything.
			Point(selectable.Color, 5);
			Assert.Equal("object+ object- ", m_events);
		}

		[Fact]
		public void ProviderWritesTheIdIntoTheRenderersBelowItThenRemovesItself()
		{
			SelectableObject selectable = Selectable("root");
			GameObject child = new GameObject("child"), orphan = new GameObject("orphan");
			child.transform.SetParent(selectable.transform);
			// above sits on the selectable itself, which is over the child's provider, and
			// untouched has no selectable above it.
			Renderer above = selectable.gameObject.AddComponent<Renderer>(), own = child.AddComponent<Renderer>(), untouched = orphan.AddComponent<Renderer>();
			foreach (GameObject target in new[] { child, orphan })
			{
				target.AddComponent<SelectableRenderersProvider>().gameObject.SendMessage("Start");
				Assert.Empty(target.transform.GetComponentsInChildren<SelectableRenderersProvider>());
			}
			// Only the child's own renderer receives the colour, read back as a Vector4.
			Assert.Equal(new Vector4[] { default, selectable.Color, default }, new[] { ObjectId(above), ObjectId(own), ObjectId(untouched) });
		}

		[Fact]
		public void SelectionPassClearsItsBufferAndDrawsTheLayerWithTheIdShader()
		{
			var pass = new SelectionPass();
			Set(pass, "m_buffer", m_texture);
			Set(pass, "m_layer", (LayerMask)8);
			CommandBuffer cmd = Frame(pass);
			RendererListDesc desc = Assert.IsType<RendererList>(cmd.commands[1]).desc;
			Assert.Equal((m_texture, ClearFlag.Color | ClearFlag.Depth), cmd.commands[0]);
			// The stub's Shader.Find only sees .shader files copied beside the test output, so
			// this check needs the project's shaders there.
			Assert.Equal((8, "Hidden/ObjectId"), (desc.layerMask.value, desc.overrideMaterial.shader.name));
		}

		/// <summary>
		/// A threshold of 1 reaches the shader as 0.01, and a threshold of 0 as 0.000001 rather
		/// than zero.
		/// </summary>
		[Theory]
		[InlineData(1f, 0.01f)]
		[InlineData(0f, 0.000001f)]
		public void OutlineDrawsTheLayerThenTheOutlineOverTheCameraColour(float threshold, float expected)
		{
			var outline = new Outline();
			Set(outline, "m_outlineLayer", (LayerMask)4);
			Set(outline, "m_threshold", threshold);
			CommandBuffer cmd = Frame(outline);
			var buffer = (RTHandle)outline.GetType().GetField("m_outlineBuffer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(outline);
			RendererListDesc desc = Assert.IsType<RendererList>(cmd.commands[1]).desc;
			var draw = Assert.IsType<FullScreenDraw>(cmd.commands[2]);
			MaterialPropertyBlock properties = draw.properties;
			Assert.Equal((buffer.rt, ClearFlag.Color), cmd.commands[0]);
			Assert.Equal((4, null, "Hidden/Outline", m_texture, 0), (desc.layerMask.value, desc.overrideMaterial, draw.material.shader.name, draw.target, draw.pass));
			// m_outlineColor is never set here, so opaque black is the value the pass holds by
			// default.
			Assert.Equal((Color.black, buffer.rt, expected), (properties.GetColor(Shader.PropertyToID("_OutlineColor")),
				properties.GetTexture(Shader.PropertyToID("_OutlineBuffer")), properties.GetFloat(Shader.PropertyToID("_Threshold"))));
			outline.CleanupPass();
			// The stub's Release nulls rt, so this shows that Cleanup released the buffer.
			Assert.Null(buffer.rt);
		}

		[Fact]
		public void DisabledOutlineDrawsNothing()
		{
			var outline = new Outline();
			// Enabled is set on the type, not on this instance.
			Outline.Enabled = false;
			Assert.False(Outline.Enabled);
			Assert.Empty(Frame(outline).commands);
		}

		private SelectableObject Selectable(string name)
		{
			var selectable = new GameObject(name).AddComponent<SelectableObject>();
			selectable.OnSelected += () => m_events += name + "+ ";
			selectable.OnUnselected += () => m_events += name + "- ";
			return selectable;
		}

		// Puts the colour under the mouse, at (x, 35) on the screen, then plays Update.
		private void Point(Color32 color, float x)
		{
			// Row 3 holds y 35, and the column is x / 10, so x 55 gives texel 35, bytes 140 to
			// 143; a negative x stays in column 0.
			new[] { color.r, color.g, color.b, color.a }.CopyTo(m_texture.pixels, (30 + Math.Max(0, (int)x / 10)) * 4);
			Mouse.current.position.value = new Vector2(x, 35);
			m_tracker.gameObject.SendMessage("Update");
		}

		private static Vector4 ObjectId(Renderer renderer)
		{
			var properties = new MaterialPropertyBlock();
			renderer.GetPropertyBlock(properties);
			return properties.GetVector(Shader.PropertyToID("_ObjectId"));
		}

		private CommandBuffer Frame(CustomPass pass)
		{
			var cmd = new CommandBuffer();
			// The camera colour buffer wraps m_texture, which the outline test expects as the draw
			// target.
			pass.ExecuteFrame(new CustomPassContext { cmd = cmd, hdCamera = new HDCamera(), cameraColorBuffer = new RTHandle { rt = m_texture } });
			return cmd;
		}

		private static void Set(object target, string name, object value) =>
			target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}
}
