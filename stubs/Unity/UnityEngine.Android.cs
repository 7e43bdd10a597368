// Stand-in for the Unity engine's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy,
// AndroidJNI, AndroidJNIHelper). There is no Java here: objects keep the fields set on them, calls are
// recorded in AndroidJavaObject.Calls and answer the default value (an empty object for object results).
// A plugin's Java class that a stand-in replaces (stubs/Sdks) is the loaded C# class of the same full name:
// calls on it go to that class's method of the same name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct jvalue
    {
        public object l;
    }

    public class AndroidJavaObject : IDisposable
    {
        private static readonly Dictionary<string, Dictionary<string, object>> StaticFields = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

        /// <summary>Every call made on a Java object: "class.method".</summary>
        public static List<string> Calls { get; } = new List<string>();

        private readonly object _standIn;

        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
            Type standIn = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
            _standIn = standIn != null ? Activator.CreateInstance(standIn) : null;
        }

        public string ClassName { get; }

        public void Call(string methodName, params object[] args)
        {
            Calls.Add(ClassName + "." + methodName);
            _standIn?.GetType().GetMethod(methodName)?.Invoke(_standIn, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Calls.Add(ClassName + "." + methodName);
            return Default<T>(methodName);
        }

        public void CallStatic(string methodName, params object[] args) => Calls.Add(ClassName + "." + methodName);

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Calls.Add(ClassName + "." + methodName);
            return Default<T>(methodName);
        }

        public T Get<T>(string fieldName) => _fields.TryGetValue(fieldName, out object v) ? (T)v : Default<T>(fieldName);

        public void Set<T>(string fieldName, T val) => _fields[fieldName] = val;

        public T GetStatic<T>(string fieldName)
        {
            if (!StaticFields.TryGetValue(ClassName, out Dictionary<string, object> fields))
            {
                fields = new Dictionary<string, object>();
                StaticFields[ClassName] = fields;
            }
            if (!fields.TryGetValue(fieldName, out object v))
            {
                v = Default<T>(fieldName);
                fields[fieldName] = v;
            }
            return (T)v;
        }

        /// <summary>
        /// Stores nothing: val is dropped and the field only gets its default if absent, so
        /// GetStatic still answers the default, whereas Unity writes val to the Java static field.
        /// </summary>
        public void SetStatic<T>(string fieldName, T val) => GetStatic<object>(fieldName);

        /// <summary>
        /// Always zero here, unlike Unity, which returns the JNI reference to the Java object;
        /// GetRawClass below does the same.
        /// </summary>
        public IntPtr GetRawObject() => IntPtr.Zero;

        public IntPtr GetRawClass() => IntPtr.Zero;

        private static T Default<T>(string name)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(name);
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)"";
            }
            return default;
        }

        /// <summary>
        /// Releases nothing; in Unity, Dispose frees the object's JNI global reference.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = javaInterface;
        }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            System.Reflection.MethodInfo method = GetType().GetMethod(methodName,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return method?.Invoke(this, args) as AndroidJavaObject;
        }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName) => IntPtr.Zero;

        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) => IntPtr.Zero;

        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature, bool isStatic) => IntPtr.Zero;

        public static jvalue[] CreateJNIArgArray(object[] args)
        {
            jvalue[] result = new jvalue[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                result[i].l = args[i];
            }
            return result;
        }
    }

    public static class AndroidJNI
    {
        /// <summary>
        /// These JNI calls invoke nothing and CallObjectMethod gives zero, unlike Unity, where they
        /// call the Java method by its ID.
        /// </summary>
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) => IntPtr.Zero;

        public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
        }

        public static void DeleteLocalRef(IntPtr obj)
        {
        }
    }
}
