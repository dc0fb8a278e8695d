// Part of the Player stand-in: fills the serialized fields a prefab or scene object would have
// set in the editor. A field of an engine type the scripts use gets a plain child object named
// after the field (arrays get several), unless a component of that type is on the object or one of
// its parents; clips are blank placeholders of one second.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    public static class AutoFill
    {
        /// <summary>Array lengths by "Type.field", where six children would be wrong.</summary>
        public static readonly Dictionary<string, int> ArrayLengths = new Dictionary<string, int>();
        public const int DefaultArrayLength = 6;
        /// <summary>"Type.field" left empty, as the scene leaves them for the code to fill.</summary>
        public static readonly HashSet<string> LeftEmpty = new HashSet<string>();

        public static void Fill(GameObject root, int depth = 3)
        {
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true).ToList())
                FillComponent(component, depth);
        }

        public static void FillComponent(MonoBehaviour component, int depth)
        {
            for (var type = component.GetType(); type != null && type.Assembly != typeof(MonoBehaviour).Assembly; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
                    if (LeftEmpty.Contains(type.Name + "." + field.Name)) continue;
                    // Hidden from the editor, so a prefab never sets it.
                    if (field.IsDefined(typeof(HideInInspector), false)) continue;
                    if (field.GetValue(component) is object current && !(current is Array a && a.Length == 0) && !IsFakeNull(current)) continue;
                    var value = Make(component, field, depth);
                    if (value != null) field.SetValue(component, value);
                }
        }

        static bool IsFakeNull(object value) { return value is UnityEngine.Object o && o == null; }

        static object Make(MonoBehaviour owner, FieldInfo field, int depth)
        {
            var type = field.FieldType;
            if (type.IsArray)
            {
                var element = type.GetElementType();
                if (!Fillable(element)) return null;
                int length = ArrayLengths.TryGetValue(owner.GetType().Name + "." + field.Name, out var n) ? n : DefaultArrayLength;
                var array = Array.CreateInstance(element, length);
                for (int i = 0; i < length; i++) array.SetValue(MakeOne(owner, element, field.Name + i, depth, false), i);
                return array;
            }
            return Fillable(type) ? MakeOne(owner, type, field.Name, depth, true) : null;
        }

        static bool Fillable(Type type)
        {
            return type == typeof(GameObject) || type == typeof(AudioClip) || type == typeof(Sprite) || type == typeof(Texture2D)
                || type == typeof(Texture) || type == typeof(Font) || type == typeof(Material) || typeof(Component).IsAssignableFrom(type);
        }

        static object MakeOne(MonoBehaviour owner, Type type, string name, int depth, bool mayShare)
        {
            if (type == typeof(AudioClip)) return AudioClip.Create(name, 44100, 1, 44100, false);
            if (type == typeof(Sprite)) return new Sprite { name = name, texture = new Texture2D(4, 4) };
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4) { name = name };
            if (type == typeof(Font)) return new Font { name = name };
            if (type == typeof(Material)) return new Material { name = name };
            // A Transform field names an object of its own, never the owner's or an ancestor's.
            if (mayShare && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Transform).IsAssignableFrom(type))
            {
                for (var t = owner.transform; t != null; t = t.parent)
                {
                    var existing = t.gameObject.GetComponent(type);
                    if (existing != null && !ReferenceEquals(existing, owner)) return existing;
                }
            }
            var existingChild = owner.transform.Find(name);
            var child = existingChild != null ? existingChild.gameObject : new GameObject(name);
            if (existingChild == null) child.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject)) return child;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return child.transform;
            var concrete = type.IsAbstract ? typeof(UnityEngine.UI.Image) : type;
            if (!type.IsAssignableFrom(concrete)) return null;
            var component = child.GetComponent(concrete) ?? child.AddComponent(concrete);
            // An animated UI part fades through a CanvasGroup.
            if (component is Animation && child.GetComponent<CanvasGroup>() == null) child.AddComponent<CanvasGroup>();
            if (component is MonoBehaviour mb && depth > 0) FillComponent(mb, depth - 1);
            return component;
        }
    }
}
