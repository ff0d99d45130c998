// The start (host): the console commands that stand in for a user's clicks and typing in the Unity player.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Obletro.Host
{
    /// <summary>
    /// Each command line is a verb and space-separated words; components are named as Type or
    /// Type[i] and members as Type[i].member, and every reference is looked up again among the
    /// active objects each time it is used.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// These flags are used for methods and properties directly, and with DeclaredOnly in
        /// Field, which walks the base classes one by one.
        /// </summary>
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Runs one command line; false for quit.</summary>
        public static bool Execute(string line, TextWriter output)
        {
            // Runs of spaces count as one separator, and quotes are not treated specially, so a
            // single word can't contain a space; set rejoins its remaining words with single
            // spaces.
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            // Any exception, including IndexOutOfRangeException from a missing argument, is
            // printed and the loop goes on; only quit returns false.
            try
            {
                switch (words[0])
                {
                    case "quit":
                        return false;
                    case "wait":
                        // wait runs frames for that much real time; numbers use the invariant
                        // culture, so the decimal separator is '.'.
                        Frames.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                        break;
                    case "call":
                        // Each argument is one word, so a string argument given to call can't
                        // contain spaces.
                        Call(words[1], words.Skip(2).ToArray());
                        break;
                    case "set":
                        // Everything after the reference becomes the value, so set can type text
                        // with spaces into an input.
                        SetMember(words[1], string.Join(" ", words.Skip(2)));
                        break;
                    case "click":
                        // The screen point goes into the event as given; the event is sent
                        // straight to the found object, with no raycast deciding what is under the
                        // point.
                        Click(Find(words[1]).gameObject, new Vector2(Number(words[2]), Number(words[3])));
                        break;
                    case "drag":
                        Drag(Find(words[1]).gameObject, new Vector2(Number(words[2]), Number(words[3])), new Vector2(Number(words[4]), Number(words[5])));
                        break;
                    case "show":
                        // With no argument every active root is printed; with a type name, each
                        // active object carrying that type is printed with its subtree.
                        output.Write(Show(words.Length > 1 ? words[1] : null));
                        break;
                    default:
                        output.WriteLine($"unknown command '{words[0]}' (call, set, click, drag, show, wait, quit)");
                        break;
                }
            }
            catch (Exception e)
            {
                // A method called by reflection throws TargetInvocationException around its own
                // exception, so the inner exception's message is the one shown.
                output.WriteLine($"{words[0]} failed: {(e is TargetInvocationException t ? t.InnerException : e).Message}");
            }
            return true;
        }

        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>Type[i]: the i-th active component of that type, in hierarchy order.</summary>
        public static Component Find(string reference)
        {
            var name = reference.Split('[')[0];
            // "Slider[2]" gives name Slider and index 2, and plain "Slider" means index 0; the
            // name must equal the simple or full type name exactly, so a base class name doesn't
            // match its subclasses.
            var index = reference.Contains('[') ? int.Parse(reference.Split('[', ']')[1]) : 0;
            // Order follows ActiveObjects: roots in EngineLoop.Roots order, each walked depth
            // first, then the components in their order on each object.
            var found = ActiveObjects().SelectMany(go => go.GetComponents<Component>())
                .Where(c => c.GetType().Name == name || c.GetType().FullName == name).ToList();
            // The message gives the count, so Slider[3] with two active sliders reports 2 found.
            if (index >= found.Count)
                throw new ArgumentException($"no active {reference} ({found.Count} found)");
            return found[index];
        }

        /// <summary>
        /// A root counts only if its own flag is on, and GetComponentsInChildren without
        /// includeInactive also skips inactive descendants and everything below them.
        /// </summary>
        static IEnumerable<GameObject> ActiveObjects() =>
            EngineLoop.Roots.Where(r => r.activeSelf).SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject);

        static (Component target, string member) Split(string reference)
        {
            var dot = reference.LastIndexOf('.');
            // The split is at the last dot, so a full type name with dots still resolves, e.g.
            // "A.B.Slider[1].value" gives component A.B.Slider[1] and member value.
            return (Find(reference.Substring(0, dot)), reference.Substring(dot + 1));
        }

        static void Call(string reference, string[] args)
        {
            var (target, name) = Split(reference);
            // The first method with that name and argument count is used, so overloads that differ
            // only in parameter types can't be chosen between; no match makes First throw
            // InvalidOperationException.
            var method = target.GetType().GetMethods(Members).First(m => m.Name == name && m.GetParameters().Length == args.Length);
            // Each word is converted to its parameter's type; a returned Task is not awaited here
            // but handed to WrapErrors, and the command returns without waiting on it.
            var result = method.Invoke(target, method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray());
            if (result is Task task)
                task.WrapErrors();
        }

        static void SetMember(string reference, string value)
        {
            var (target, name) = Split(reference);
            // The field search includes private fields of base classes; a property is looked up
            // only when no field has that name.
            var field = Field(target.GetType(), name);
            var property = field == null ? target.GetType().GetProperty(name, Members) : null;
            var current = field != null ? field.GetValue(target) : property?.GetValue(target);
            // If the member holds a widget, the value goes to that widget; otherwise, if the
            // target itself is a widget, the member name is ignored and the target gets the value;
            // only then is the member assigned. With neither a field nor a property found,
            // property is null and the next line throws.
            if (!SetWidget(current as Component, value) && !SetWidget(target, value))
            {
                var type = field?.FieldType ?? property.PropertyType;
                if (field != null)
                    field.SetValue(target, Convert(value, type));
                else
                    property.SetValue(target, Convert(value, type));
            }
        }

        static FieldInfo Field(Type type, string name)
        {
            // DeclaredOnly on each class up the chain is what makes private fields declared in
            // base classes reachable; null when no class has the name.
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetField(name, Members | BindingFlags.DeclaredOnly) is FieldInfo f)
                    return f;
            return null;
        }

        /// <summary>Typing into an input (then ending the edit), picking a dropdown index, switching a toggle, moving a slider.</summary>
        static bool SetWidget(Component widget, string value)
        {
            switch (widget)
            {
                case TMP_InputField input:
                    // The widget properties are set through their setters, which raise the
                    // widgets' change events as a user edit would; end-edit is raised by hand
                    // because setting text alone doesn't raise it.
                    input.text = value;
                    input.onEndEdit.Invoke(input.text);
                    return true;
                case TMP_Dropdown dropdown:
                    // The value is an option index, not option text.
                    dropdown.value = int.Parse(value);
                    return true;
                case Toggle toggle:
                    toggle.isOn = bool.Parse(value);
                    return true;
                case Slider slider:
                    slider.value = Number(value);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Order matters: strings pass through unchanged, so "null" stays text for a string
        /// parameter; enums parse ignoring case; "null" gives null for other reference types;
        /// components and interfaces are resolved as references such as "Slider[1]"; everything
        /// else goes through ChangeType with the invariant culture.
        /// </summary>
        static object Convert(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (text == "null" && !type.IsValueType)
                return null;
            // For an interface parameter the text must name a component type that implements it,
            // or the invoke fails on the argument type.
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
                return Find(text);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Pointer down and up at a screen point on that object's handlers, as a mouse click.</summary>
        static void Click(GameObject target, Vector2 position)
        {
            // Down, up and click go in that order to the target alone; ExecuteEvents.Execute
            // doesn't pass events on to parent objects.
            var data = new PointerEventData(EventSystem.current) { position = position, pressPosition = position, button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>Pointer down at one screen point, moves over half a second of frames to the other, then up: a mouse drag.</summary>
        static void Drag(GameObject target, Vector2 from, Vector2 to)
        {
            var data = new PointerEventData(EventSystem.current) { position = from, pressPosition = from, button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
            // Ten steps of 0.05 s make the half second; step i moves i/10 of the way, so step 10
            // lands exactly on the end point, and frames run between moves so the UI can react
            // during the drag.
            for (var i = 1; i <= 10; i++)
            {
                Frames.Run(0.05f);
                data.position = Vector2.Lerp(from, to, i / 10f);
                ExecuteEvents.Execute(target, data, ExecuteEvents.pointerMoveHandler);
                ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
            }
            // The up event carries the last position, which equals the end point.
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
        }

        /// <summary>The active UI as text: object names with texts, input values, toggles, dropdowns and interactable state.</summary>
        public static string Show(string typeName)
        {
            var text = new StringBuilder();
            var roots = typeName == null
                ? EngineLoop.Roots.Where(r => r.activeSelf).Select(r => r.transform)
                : ActiveObjects().Where(go => go.GetComponents<Component>().Any(c => c.GetType().Name == typeName)).Select(go => go.transform);
            foreach (var root in roots)
                Show(root, 0, text);
            return text.ToString();
        }

        static void Show(Transform transform, int depth, StringBuilder text)
        {
            // Only the object's own flag is checked, and returning here also hides the whole
            // subtree below an inactive object.
            if (!transform.gameObject.activeSelf)
                return;
            var parts = new List<string>();
            // Each component adds at most one part, from the first case it matches, so an object
            // with several components can show several parts.
            foreach (var component in transform.GetComponents<Component>())
                switch (component)
                {
                    case TMP_InputField input:
                        parts.Add($"input \"{input.text}\"");
                        break;
                    case TMP_Dropdown dropdown:
                        parts.Add($"dropdown {dropdown.value} [{string.Join(" | ", dropdown.options.Select(o => o.text))}]");
                        break;
                    case Toggle toggle:
                        parts.Add(toggle.isOn ? "[x]" : "[ ]");
                        break;
                    case Slider slider:
                        parts.Add($"slider {slider.value:0.##}/{slider.maxValue:0.##}");
                        break;
                    case CanvasGroup group:
                        parts.Add($"alpha {group.alpha:0.##}");
                        break;
                    // Video and audio lines appear only once a file is set; a video that is
                    // prepared but not playing is shown as paused.
                    case UnityEngine.Video.VideoPlayer video when !string.IsNullOrEmpty(video.url):
                        parts.Add($"video \"{Path.GetFileName(video.url)}\" {(video.isPlaying ? "playing" : video.isPrepared ? "paused" : "stopped")} {video.time:0.##}/{video.length:0.##} s");
                        break;
                    case TBE.SpatDecoderFile audio when !string.IsNullOrEmpty(audio.file):
                        parts.Add($"audio \"{Path.GetFileName(audio.file)}\" {audio.getPlayState()} {audio.getElapsedTimeInMs():0} ms");
                        break;
                    case Renderer renderer when renderer.sharedMaterial != null:
                        var image = renderer.sharedMaterial.mainTexture;
                        // The shader keywords and main texture size tell which sphere material
                        // shows what; an empty keyword list prints as "[]".
                        parts.Add($"[{string.Join(",", renderer.sharedMaterial.shaderKeywords)}] texture {(image == null ? "none" : $"{image.GetType().Name} {image.width}x{image.height}")}");
                        break;
                    case TMP_Text label when !string.IsNullOrEmpty(label.text):
                        parts.Add($"\"{label.text}\"");
                        break;
                    case Text label when !string.IsNullOrEmpty(label.text):
                        parts.Add($"\"{label.text}\"");
                        break;
                }
            // Only the first Selectable on the object is checked, and its state is printed only
            // when it is off.
            if (transform.GetComponent<Selectable>() is Selectable selectable && !selectable.interactable)
                parts.Add("(not interactable)");
            // Two spaces per depth level, e.g. depth 2 gives four spaces, then the name and, if
            // any parts exist, ": " and the parts joined by spaces.
            text.Append(new string(' ', depth * 2)).Append(transform.name);
            if (parts.Count > 0)
                text.Append(": ").Append(string.Join(" ", parts));
            text.AppendLine();
            foreach (Transform child in transform)
                Show(child, depth + 1, text);
        }
    }
}
