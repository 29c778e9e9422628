// Stand-in for Unity's Android JNI bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI, AndroidJNIHelper, jvalue): not on Android, so never reached; does nothing.
using System;

namespace UnityEngine
{
#pragma warning disable CS8981 // Unity's own lower-case name
	public struct jvalue
	{
		public bool z;
		public int i;
		public long j;
		public double d;
		public IntPtr l;
	}
#pragma warning restore CS8981

	public class AndroidJavaObject
	{
		protected readonly string ClassName;

		public AndroidJavaObject(string className, params object[] args)
		{
			ClassName = className;
		}

		/// <summary>
		/// Calls no Java method and returns the type's default, where Unity's Call invokes the
		/// named Java method.
		/// </summary>
		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return default(ReturnType);
		}

		public void CallStatic(string methodName, params object[] args)
		{
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return default(ReturnType);
		}

		public FieldType Get<FieldType>(string fieldName)
		{
			return default(FieldType);
		}

		public override string ToString()
		{
			return "AndroidJavaObject(" + ClassName + ")";
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public static class AndroidJNI
	{
		/// <summary>
		/// Gives a zero pointer here, where Unity looks the class up through JNI.
		/// </summary>
		public static IntPtr FindClass(string name) { return IntPtr.Zero; }
		public static IntPtr NewGlobalRef(IntPtr obj) { return obj; }
		public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
		public static IntPtr CallStaticObjectMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
		public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { }
		public static int GetArrayLength(IntPtr array) { return 0; }
		public static int[] FromIntArray(IntPtr array) { return new int[0]; }
		public static IntPtr[] FromObjectArray(IntPtr array) { return new IntPtr[0]; }
		public static string GetStringUTFChars(IntPtr str) { return string.Empty; }
	}

	public static class AndroidJNIHelper
	{
		public static jvalue[] CreateJNIArgArray(object[] args)
		{
			return new jvalue[args == null ? 0 : args.Length];
		}
	}
}
