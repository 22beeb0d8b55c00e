// Stand-in for Unity's Android Java bridge: Java classes are the C# classes of the "Android" stub assembly, called by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message, Exception inner = null) : base(message, inner) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		internal readonly Type type;
		internal object obj;

		internal AndroidJavaObject(Type type, object obj) { this.type = type; this.obj = obj; }

		public AndroidJavaObject(string className, params object[] args) : this(FindClass(className), null)
		{
			var ctor = Pick(type.GetConstructors(), ref args);
			if (ctor == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " for " + args.Length + " arguments");
			obj = Run(() => ((ConstructorInfo)ctor).Invoke(args));
		}

		internal static Type FindClass(string className)
		{
			lock (types)
			{
				if (types.TryGetValue(className, out var t)) return t;
				string name = className.Replace('/', '.').Replace('$', '+');
				t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null);
				if (t == null)
				{
					foreach (Func<Assembly> load in new Func<Assembly>[] { () => Assembly.Load("Android"), () => Assembly.LoadFrom(System.IO.Path.Combine(AppContext.BaseDirectory, "Android.dll")) })
					{
						try { t = load().GetType(name, false); } catch (Exception) { }
						if (t != null) break;
					}
				}
				if (t == null) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
				return types[className] = t;
			}
		}

		static object Run(Func<object> f)
		{
			try { return f(); }
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				if (e.InnerException is AndroidJavaException) ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw new AndroidJavaException(e.InnerException.GetType().FullName + ": " + e.InnerException.Message, e.InnerException);
			}
		}

		static MethodBase Pick(IEnumerable<MethodBase> methods, ref object[] args)
		{
			args = args ?? new object[0];
			foreach (bool loose in new[] { false, true })
				foreach (var m in methods)
				{
					var ps = m.GetParameters();
					if (ps.Length != args.Length) continue;
					var r = new object[args.Length];
					int i = 0;
					while (i < ps.Length && Adapt(args[i], ps[i].ParameterType, loose, false, out r[i])) i++;
					if (i == ps.Length) { args = r; return m; }
				}
			return null;
		}

		internal static bool Adapt(object a, Type p, bool loose, bool wrap, out object r)
		{
			r = a is AndroidJavaObject o && !(wrap && p == typeof(AndroidJavaObject)) ? o.obj : a;
			if (r == null) return !p.IsValueType;
			if (p.IsInstanceOfType(r)) return true;
			if (wrap && p == typeof(AndroidJavaObject)) { r = new AndroidJavaObject(r.GetType(), r); return true; }
			if (r is AndroidJavaRunnable run && p == typeof(Action)) { r = new Action(run); return true; }
			if (!loose || !(r is IConvertible) || !typeof(IConvertible).IsAssignableFrom(p)) return false;
			try { r = System.Convert.ChangeType(r, p); return true; } catch (Exception) { return false; }
		}

		internal static T To<T>(object v)
		{
			if (v == null) return default(T);
			if (v is T t) return t;
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(v.GetType(), v);
			if (typeof(T) == typeof(string)) return (T)(object)v.ToString();
			return (T)System.Convert.ChangeType(v, typeof(T));
		}

		object Invoke(string name, object[] args, bool isStatic)
		{
			var flags = All | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
			var ms = type.GetMethods(flags).Where(m => m.Name == name).ToArray();
			// When no method has the exact name, a name that differs only in case is accepted
			// here, whereas Java and Unity's JNI lookup match method names exactly.
			if (ms.Length == 0) ms = type.GetMethods(flags).Where(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
			var mi = Pick(ms, ref args);
			if (mi == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: " + type.FullName + "." + name + " for " + (args ?? new object[0]).Length + " arguments");
			return Run(() => mi.Invoke(isStatic ? null : obj, args));
		}

		MemberInfo Field(string name, bool isStatic)
		{
			var flags = All | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
			// A property is read when no field has the name, whereas Unity's Get and GetStatic
			// read Java fields only.
			return (MemberInfo)type.GetField(name, flags) ?? type.GetProperty(name, flags)
				?? throw new AndroidJavaException("java.lang.NoSuchFieldError: " + type.FullName + "." + name);
		}

		object GetValue(string name, bool isStatic)
		{
			var m = Field(name, isStatic);
			object target = isStatic ? null : obj;
			return Run(() => m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target, null));
		}

		public void Call(string methodName, params object[] args) { Invoke(methodName, args, false); }
		public T Call<T>(string methodName, params object[] args) { return To<T>(Invoke(methodName, args, false)); }
		public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args, true); }
		public T CallStatic<T>(string methodName, params object[] args) { return To<T>(Invoke(methodName, args, true)); }
		public T Get<T>(string fieldName) { return To<T>(GetValue(fieldName, false)); }
		public T GetStatic<T>(string fieldName) { return To<T>(GetValue(fieldName, true)); }
		/// <summary>
		/// Dispose only drops the reference to the wrapped object here, while Unity's releases the
		/// Java global reference that it holds.
		/// </summary>
		public void Dispose() { obj = null; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(FindClass(className), null) { }
	}

	public class AndroidJavaProxy
	{
		/// <summary>
		/// The interface name is ignored in this stub, whereas Unity's proxy looks up that Java
		/// interface class.
		/// </summary>
		public AndroidJavaProxy(string javaInterface) { }

		public virtual object Invoke(string methodName, object[] args)
		{
			args = args ?? new object[0];
			var ms = GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Where(m => m.Name == methodName);
			var mi = ms.FirstOrDefault(m => m.GetParameters().Length == args.Length);
			if (mi == null) throw new AndroidJavaException("No such proxy method: " + GetType().FullName + "." + methodName + " for " + args.Length + " arguments");
			var ps = mi.GetParameters();
			var call = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
				if (!AndroidJavaObject.Adapt(args[i], ps[i].ParameterType, true, true, out call[i])) throw new AndroidJavaException("java.lang.IllegalArgumentException: " + methodName + " argument " + i);
			object r;
			try { r = mi.Invoke(this, call); }
			catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
			return r is AndroidJavaObject o ? o.obj : r;
		}
	}
}
