// Sets the serialized fields that Unity's editor would fill in a scene or prefab.
using System;
using System.Reflection;

namespace GameHost
{
    internal static class Wire
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Sets a field (private [SerializeField] ones included) by name and returns the target.</summary>
        public static T Set<T>(this T target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Flags | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static object Get(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Flags | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>A new instance of a (possibly private) [Serializable] class nested in another type.</summary>
        public static object New(Type owner, string nested, params (string field, object value)[] fields)
        {
            Type type = owner.GetNestedType(nested, BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new MissingMemberException(owner.Name, nested);
            object instance = Activator.CreateInstance(type, true);
            foreach (var (field, value) in fields) instance.Set(field, value);
            return instance;
        }

        /// <summary>An array of the given element type, for fields typed by a private nested class.</summary>
        public static Array ArrayOf(Type element, params object[] items)
        {
            Array array = Array.CreateInstance(element, items.Length);
            for (int i = 0; i < items.Length; i++) array.SetValue(items[i], i);
            return array;
        }
    }
}
