// Plays the engine's and the GPU's part; what it prints is computed by the project's classes.
using System;
using System.Reflection;
using Oblelin.PPSelection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

// The screen is ten times the texture's 20 by 10 size each way, so mouse x 50 and 150 fall over
// texture columns 5 and 15.
Screen.width = 200;
Screen.height = 100;
var texture = new RenderTexture(20, 10, 24);
var selectionPass = new SelectionPass();
Set(selectionPass, "m_buffer", texture);
// 256 is 1 << 8, the mask for the layer 8 that Build gives each body.
Set(selectionPass, "m_layer", (LayerMask)256);
var outline = new Outline();
Set(outline, "m_outlineLayer", (LayerMask)256);
Set(outline, "m_outlineColor", new Color(1, 0.5f, 0, 1));
Set(outline, "m_threshold", 1f);
var tracker = new GameObject("Tracker").AddComponent<SelectionTracker>();
Set(tracker, "m_texture", texture);
// AddComponent never calls Start, so it is sent here once m_texture is set.
tracker.gameObject.SendMessage("Start");
SelectableObject[] objects = { Build("Cube"), Build("Sphere") };
// This runs before the squares are written, because the stub's SetRenderTarget clears the texture
// at once.
Frame(selectionPass);
// Index 2 comes after the target and the renderer list that the outline pass records first.
var draw = (FullScreenDraw)Frame(outline).commands[2];

// The GPU's part: each object's renderer fills a square, left or right, with its _ObjectId.
for (int o = 0; o < objects.Length; o++)
{
	var properties = new MaterialPropertyBlock();
	objects[o].GetComponentsInChildren<Renderer>()[0].GetPropertyBlock(properties);
	Vector4 id = properties.GetVector(Shader.PropertyToID("_ObjectId"));
	Color32 pixel = new Color(id.x, id.y, id.z, id.w);
	for (int i = 0; i < 200; i++)
	{
		// Column is i % 20 and row is i / 20: the Cube gets columns 2 to 7 and the Sphere columns
		// 12 to 17, both on rows 2 to 7.
		if (i % 20 - o * 10 is > 1 and < 8 && i / 20 is > 1 and < 8)
		{
			new[] { pixel.r, pixel.g, pixel.b, pixel.a }.CopyTo(texture.pixels, i * 4);
		}
	}
}

foreach (var (where, x) in new[] { ("over the Cube", 50), ("over the Sphere", 150), ("off screen", -20), ("over empty space", 100), ("back over the Cube", 50) })
{
	Console.WriteLine($"Mouse {where}:");
	Mouse.current.position.value = new Vector2(x, 50);
	tracker.gameObject.SendMessage("Update");
	Hovered();
}
Console.WriteLine($"Outline colour {draw.properties.GetColor(Shader.PropertyToID("_OutlineColor"))}, threshold {draw.properties.GetFloat(Shader.PropertyToID("_Threshold"))}");
Outline.Enabled = false;
// The tests expect a disabled Outline to record nothing, so this prints 0.
Console.WriteLine($"Outline disabled: the next frame draws {Frame(outline).commands.Count} times");
Console.WriteLine("Hovered SelectableObject destroyed:");
// The stub's Destroy runs OnDisable, which the tests expect to end the hover.
UnityEngine.Object.Destroy(SelectionTracker.HoverObject);
Hovered();
selectionPass.CleanupPass();
outline.CleanupPass();
Console.WriteLine("Both passes cleaned up");

SelectableObject Build(string name)
{
	var selectable = new GameObject(name).AddComponent<SelectableObject>();
	selectable.OnSelected += () => Console.WriteLine($"  {name}: OnSelected");
	selectable.OnUnselected += () => Console.WriteLine($"  {name}: OnUnselected");
	var body = new GameObject(name + " body") { layer = 8 };
	body.transform.SetParent(selectable.transform);
	body.AddComponent<Renderer>();
	selectable.gameObject.AddComponent<SelectableRenderersProvider>().gameObject.SendMessage("Start");
	return selectable;
}

void Hovered() => Console.WriteLine($"  hovering {SelectionTracker.HoverObject?.gameObject.name ?? "nothing"}");

CommandBuffer Frame(CustomPass pass)
{
	var cmd = new CommandBuffer();
	pass.ExecuteFrame(new CustomPassContext { cmd = cmd, hdCamera = new HDCamera(), cameraColorBuffer = new RTHandle() });
	return cmd;
}

// GetField finds only private fields that the runtime type declares itself, and a wrong name
// leaves a null field, so SetValue throws.
static void Set(object target, string name, object value) => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
