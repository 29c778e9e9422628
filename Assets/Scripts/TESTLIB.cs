/*
 * Makes calls from Unity C# into an Android Java class, then passes a small dictionary through
 * Prime31's JSON encoder and decoder, logging each result. On Android the constructor calls the
 * class's static DOTEST and gets an instance through the static Instance. It runs MakeTestCalls2
 * only when that instance is non-null, and MakeTestCalls2 reads the shared _ActivityObject and
 * _MyActivityClass fields. MakeTestCalls2 first uses the AndroidJavaObject and AndroidJavaClass
 * helpers for instance calls, static calls and a field read. It then uses raw JNI to look up
 * static methods by signature and call them with a boxed java.lang.Boolean. The JSON part runs on
 * every platform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;

public class TESTLIB
{
	private readonly AndroidJavaClass _ActivityClass;
	private readonly AndroidJavaObject _ActivityObject;
	private readonly AndroidJavaClass _MyActivityClass;
	/// <summary>
	/// MakeTestCalls2 is reached only after Instance returned an object, because its instance calls
	/// and field read dereference _ActivityObject.
	/// </summary>
	public TESTLIB()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			_MyActivityClass = new AndroidJavaClass("com.pelrenix.testlib.ExtendedTestActivity");
			_MyActivityClass.CallStatic("DOTEST");
			_ActivityObject = _MyActivityClass.CallStatic<AndroidJavaObject>("Instance");
			
			if(_ActivityObject != null)
			{
				Debug.Log("FOUND OBJECT " + _ActivityObject);
				MakeTestCalls2();
			}
			else
			{
				Debug.Log("CANT FIND ACTIVITY");
			}
		}
		
		
		
		// json test
		Dictionary<string,string> dict = new Dictionary<string,string>();
		dict.Add( "key0", "value0" );
		dict.Add( "key1", "value1" );
		string json = Prime31.Json.encode( dict );
		// The cast below requires decode to yield a Dictionary<string, object> for a JSON object;
		// any other result type makes it throw InvalidCastException.
		object result = Prime31.Json.decode(json);
		
		Debug.Log( result.ToString() );
		
		Dictionary<string, object> dict2 = (Dictionary<string, object>)result;
		// The indexer throws KeyNotFoundException for an absent key; both keys were added before
		// encoding.
		Debug.Log( dict2["key0"] );
		Debug.Log( dict2["key1"] );
		
		object test0;
		// TryGetValue gives String.Empty for a missing key instead of throwing; here "key0" is
		// present, so result2 becomes "value0".
		string result2 = dict2.TryGetValue("key0",out test0) ? test0.ToString() : System.String.Empty;
		
		
		Debug.Log( result2 );
		
	}
	
	void Start ()
	{
		
		
	}
	
	
	/// <summary>
	/// Needs both Java fields set, which the constructor guarantees only on Android with a non-null
	/// Instance; the platform check keeps non-Android runs out.
	/// </summary>
	public void MakeTestCalls2()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			// Simple Call
			int resT2 = _ActivityObject.Call<int>("testInt", 128);
			// Call and CallStatic pick the Java method by name and the runtime types of the
			// arguments.
			string resT1 = _ActivityObject.Call<string>("testStringString","s2");
			
			// Simple StaticCall
			resT2 = _MyActivityClass.CallStatic<int>("testIntStatic", 256);
			resT1 = _MyActivityClass.CallStatic<string>("testStringStringStatic","s1");
			
			//Access fields
			string[] arrayResults = _ActivityObject.Get<string[]>("ArrayField");
			
			// Get<string[]> reads the Java field ArrayField; a null Java array arrives as null and
			// takes the else branch.
			if(arrayResults != null)
			{
				Debug.Log("testArrayField : found "+arrayResults);
				
				for(int k=0;k<arrayResults.Length;k++)
				{
					Debug.Log("testArray : arrayResults["+k+"]="+arrayResults[k]);
				}
			}
			else
			{
				Debug.Log("testArrayField : field not found");
			}
			
			// Calls the instance method testArray with a string and an int; a null result is
			// simply not logged.
			arrayResults = _ActivityObject.Call<string[]>("testArray","testArray",5);
			
			if(arrayResults != null)
			{
				Debug.Log("testArray : found "+arrayResults);
				
				for(int k=0;k<arrayResults.Length;k++)
				{
					Debug.Log("testArray : arrayResults["+k+"]="+arrayResults[k]);
				}
			}
			
			// nullable boolean test
			System.IntPtr clazz = AndroidJNI.NewGlobalRef(AndroidJNI.FindClass("com.pelrenix.testlib.ExtendedTestActivity"));
			// A global reference keeps the class handle valid for every method-ID lookup and
			// static call that follows.
			Debug.Log("testArrayNullable : Try To Get Method at activity="+clazz);
			System.IntPtr methodTestArrayNullable = AndroidJNI.GetStaticMethodID(clazz , "testArrayNullable","(Ljava/lang/Boolean;)[Ljava/lang/String;");
			Debug.Log("testArrayNullable : WE GOT A testArrayNullable AT POINTER "+methodTestArrayNullable);
			
			System.IntPtr methodTestVoidMethod = AndroidJNI.GetStaticMethodID(clazz, "testVoidMethod", "(Ljava/lang/Boolean;)V");
			Debug.Log("testArrayNullable : WE GOT A testVoidMethod AT POINTER "+methodTestVoidMethod);
			
			System.IntPtr methodTestIntArrayPtr = AndroidJNI.GetStaticMethodID(clazz, "testArrayInt", "(Ljava/lang/Boolean;)[I");
			Debug.Log("testArrayNullable : WE GOT A methodTestIntArrayPtr AT POINTER "+methodTestIntArrayPtr);
			
			System.IntPtr methodInputInt = AndroidJNI.GetStaticMethodID(clazz, "testInputInt", "(II)V");
			Debug.Log("testArrayNullable : WE GOT A testInputInt AT POINTER "+methodInputInt);
			
			var mytest = new object[1];
			// The Java parameters are boxed java.lang.Boolean, not primitive boolean, so a Boolean
			// object is built; CreateJNIArgArray turns it into a jobject argument.
			mytest[0] = new AndroidJavaObject("java.lang.Boolean",true);
			
			AndroidJNI.CallStaticVoidMethod(
				clazz, 
				methodTestVoidMethod, 
				AndroidJNIHelper.CreateJNIArgArray(mytest)
				);
			
			Debug.Log("testArrayNullable : void method was called");
			
			
			// The raw result is a JNI reference; IntPtr.Zero means the Java method returned null.
			System.IntPtr callObjPtr = AndroidJNI.CallStaticObjectMethod(
				clazz, 
				methodTestIntArrayPtr, 
				AndroidJNIHelper.CreateJNIArgArray(mytest)
				);
			
			Debug.Log("testArrayNullable : testArrayInt method was called");
			
			
			
			if(callObjPtr == System.IntPtr.Zero)
			{
				Debug.Log("testArrayNullable : callObjPtr=0 method returns null");
			}
			else
			{
				Debug.Log("testArrayNullable : WE HAVE RESULT, NOW TRY PARSE IT callObjPtr="+callObjPtr);
				// FromIntArray copies the Java int[] into a managed int[] for logging.
				int[] objptrs = AndroidJNI.FromIntArray(callObjPtr);
				Debug.Log("testArrayNullable : objptrs.Length="+objptrs.Length+" trying to get data");
				for(int cnt11=0;cnt11<objptrs.Length;cnt11++)
				{
					Debug.Log("testArrayNullable : objptrs["+cnt11+"]="+objptrs[cnt11]);
				}
				
			}
			
			callObjPtr = AndroidJNI.CallStaticObjectMethod(
				clazz, 
				methodTestArrayNullable, 
				AndroidJNIHelper.CreateJNIArgArray(mytest)
				);
			
			Debug.Log("testArrayNullable : testArray method was called");
			
			
			if(callObjPtr == System.IntPtr.Zero)
			{
				Debug.Log("testArrayNullable : callObjPtr=0 method returns null");
			}
			else
			{
				Debug.Log("testArrayNullable : WE HAVE RESULT, NOW TRY PARSE IT callObjPtr="+callObjPtr);
				Debug.Log("testArrayNullable : GetArrayLength="+AndroidJNI.GetArrayLength(callObjPtr));
				
				// FromObjectArray gives one IntPtr per element; a zero entry is a Java null
				// string, so it is logged as "null" rather than passed to GetStringUTFChars.
				System.IntPtr[] objptrs = AndroidJNI.FromObjectArray(callObjPtr);
				Debug.Log("testArrayNullable : objptrs.Length="+objptrs.Length+" trying to get data");
				
				for(int cnt11=0;cnt11<objptrs.Length;cnt11++)
				{
					long jObjPtr = objptrs[cnt11].ToInt64();
					Debug.Log("testArrayNullable : objptrs["+cnt11+"]="+(jObjPtr)+", decoded="+(jObjPtr==0?"null":AndroidJNI.GetStringUTFChars(objptrs[cnt11])));
				}
			}
			
			// new args call test
			var mytest2 = new object[2];
            // Arguments for testInputInt, whose signature is (II)V; CreateJNIArgArray converts the
            // C# int 2 into a jint.
            mytest2[0] = 2;
			mytest2[1] = new AndroidJavaObject("java.lang.Boolean",true);
			AndroidJNI.CallStaticVoidMethod(
				clazz, 
				methodInputInt, 
				AndroidJNIHelper.CreateJNIArgArray(mytest2)
				);
		}
	}
	
	
	void Update ()
	{
		
	}
}
