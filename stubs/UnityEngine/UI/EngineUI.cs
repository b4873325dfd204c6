// Stand-in for the player's hand on Unity's UI (the input module); the engine is not available here.
// The UI part of the player-loop API: deliver clicks and typing to named widgets, list the screen.
// Name lookup: only active-in-hierarchy scene objects; a name may be a path suffix ("Panel/Close"), and each
// part of it an object's name or the text that the object shows ("Elixir of vigor/CastButton").
// When several objects match, the last one in hierarchy order wins: Unity draws later siblings on
// top, so that is the one a player would hit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        // Button (or Toggle) named so, enabled and interactable: pointer down, up and click, as Unity's
        // input module sends them (the click invokes Button.onClick). False if there is none.
        public static bool Click(string name)
        {
            var target = UiTarget<Selectable>(name, s => s is IPointerClickHandler && s.IsInteractable());
            return target != null && UiPress(target.gameObject, null, true);
        }

        // Pointer press (down only) on any object named so, e.g. a chat row (IPointerDownHandler).
        public static bool PointerDown(string name, Vector2? position = null)
        {
            var go = UiTarget<Transform>(name)?.gameObject;
            return go != null && UiPress(go, position, false);
        }

        // Full press and release on any object named so (IPointerClickHandler, e.g. the map viewer).
        public static bool PointerClick(string name, Vector2? position = null)
        {
            var go = UiTarget<Transform>(name)?.gameObject;
            return go != null && UiPress(go, position, true);
        }

        // TMP_InputField or InputField: pressed (selected), text set (onValueChanged if it changed),
        // then left (onEndEdit).
        public static bool Type(string name, string text)
        {
            var field = UiTarget<InputFieldBase>(name, s => s.IsInteractable());
            if (field == null)
            {
                return false;
            }
            UiPress(field.gameObject, null, true);
            field.text = text;
            field.onEndEdit.Invoke(field.text);
            return true;
        }

        public static bool SetToggle(string name, bool on)
        {
            var toggle = UiTarget<Toggle>(name, t => t.IsInteractable());
            if (toggle != null)
            {
                toggle.isOn = on;
            }
            return toggle != null;
        }

        public static bool SetSlider(string name, float v)
        {
            var slider = UiTarget<Slider>(name, s => s.IsInteractable());
            if (slider != null)
            {
                slider.value = v;
            }
            return slider != null;
        }

        public static bool SetDropdown(string name, int v)
        {
            var dropdown = UiTarget<TMP_Dropdown>(name, d => d.IsInteractable());
            if (dropdown != null)
            {
                dropdown.value = v;
            }
            return dropdown != null;
        }

        // Active scene objects in hierarchy order, two spaces per depth. Lines: "Name: text" (TMP_Text or
        // Text, tags stripped), "[Name]" button, "[x] Name"/"[ ] Name" toggle, "Name = text" input field
        // (password as *), "Name = option" dropdown, "Name = 0.5" slider; a widget that is disabled or
        // not interactable ends in " (disabled)". Other objects show their name only when something
        // below them shows.
        public static string DumpScreen()
        {
            var sb = new StringBuilder();
            foreach (var root in SceneRoots())
            {
                if (root != null && root.activeInHierarchy)
                {
                    UiDump(root.transform, 0, sb);
                }
            }
            return sb.ToString();
        }

        private static T UiTarget<T>(string name, Func<T, bool> ok = null) where T : Component
        {
            T found = null;
            var path = name.Split('/');
            foreach (var root in SceneRoots())
            {
                if (root != null && root.activeInHierarchy)
                {
                    UiWalk(root.transform, t =>
                    {
                        if (!UiNameMatches(t, path))
                        {
                            return;
                        }
                        foreach (var c in t.GetComponents<T>())
                        {
                            if ((c is not Behaviour b || b.enabled) && (ok == null || ok(c)))
                            {
                                found = c;
                            }
                        }
                    });
                }
            }
            return found;
        }

        private static void UiWalk(Transform t, Action<Transform> visit)
        {
            visit(t);
            for (var i = 0; i < t.childCount; i++)
            {
                var child = t.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    UiWalk(child, visit);
                }
            }
        }

        private static bool UiNameMatches(Transform t, string[] path)
        {
            for (var i = path.Length - 1; i >= 0; i--, t = t.parent)
            {
                // A name may also be the text that the object shows, as a player reads a button or a row.
                if (t == null || t.name != path[i] && UiLabel(t) != path[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static string UiLabel(Transform t)
        {
            var label = t.GetComponentInChildren<TMP_Text>();
            return label != null ? label.text : null;
        }

        // Unity's input module: a press deselects the current selection unless it goes to the same
        // selectable, then pointer down goes up the hierarchy to the first handler; the release sends
        // pointer up and, when the pressed object is also the click handler, the click.
        private static bool UiPress(GameObject go, Vector2? position, bool release)
        {
            var es = EventSystem.current;
            var pos = position ?? (Vector2)go.transform.position;
            var data = new PointerEventData(es) { position = pos, pressPosition = pos, clickCount = 1 };
            EventSystem.pointerOverUI++;
            try
            {
                if (es != null && UIEvents.GetHandler<ISelectHandler>(go) != es.currentSelectedGameObject)
                {
                    es.SetSelectedGameObject(null, data);
                }
                var press = UIEvents.ExecuteHierarchy<IPointerDownHandler>(go, h => h.OnPointerDown(data));
                var clickHandler = UIEvents.GetHandler<IPointerClickHandler>(go);
                press ??= clickHandler;
                data.pointerPress = press;
                if (release && press != null)
                {
                    UIEvents.Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
                    if (press == clickHandler)
                    {
                        UIEvents.Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
                    }
                }
                return press != null;
            }
            finally
            {
                EventSystem.pointerOverUI--;
            }
        }

        private static bool UiDump(Transform t, int depth, StringBuilder sb)
        {
            var below = new StringBuilder();
            var any = false;
            for (var i = 0; i < t.childCount; i++)
            {
                var child = t.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    any |= UiDump(child, depth + 1, below);
                }
            }
            var indent = new string(' ', depth * 2);
            var line = UiLine(t.gameObject);
            if (line == null && !any)
            {
                return false;
            }
            sb.Append(indent).Append((line ?? t.name).Replace("\n", "\n" + indent + "  ")).Append('\n').Append(below);
            return true;
        }

        private static string UiLine(GameObject go)
        {
            string line = null;
            var name = go.name;
            var sel = go.GetComponent<Selectable>();
            if (sel is TMP_Dropdown dropdown)
            {
                line = name + " = " + dropdown.ShownText;
            }
            else if (sel is Slider slider)
            {
                line = name + " = " + slider.value.ToString("0.###", CultureInfo.InvariantCulture);
            }
            else if (sel is InputFieldBase field)
            {
                line = name + " = " + UiMask(field.text, field.contentType == InputFieldBase.ContentType.Password);
            }
            else if (sel is Toggle toggle)
            {
                line = (toggle.isOn ? "[x] " : "[ ] ") + name;
            }
            else if (sel is Button)
            {
                line = "[" + name + "]";
            }
            if (line != null && (!sel.enabled || !sel.IsInteractable()))
            {
                line += " (disabled)";
            }
            var text = UiText(go);
            if (text != null)
            {
                line = line == null ? name + ": " + text : line + " " + text;
            }
            return line;
        }

        private static string UiText(GameObject go)
        {
            var tmp = go.GetComponent<TMP_Text>();
            var raw = tmp != null && tmp.enabled ? tmp.text : null;
            var legacy = go.GetComponent<Text>();
            raw ??= legacy != null && legacy.enabled ? legacy.text : null;
            var plain = TMP_Text.StripTags(raw);
            return plain.Trim().Length > 0 ? plain : null;
        }

        private static string UiMask(string text, bool password) => password ? new string('*', text.Length) : text;
    }
}
