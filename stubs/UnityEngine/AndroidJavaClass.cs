// Stand-in for Unity's Java bridge: a static call on a Java class is printed instead of made.
using System;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		protected string className;

		public void CallStatic(string methodName, params object[] args)
		{
			string list = args == null ? "null" : string.Join(", ", args.Select(a => a == null ? "null" : a.ToString()));
			Console.Out.WriteLine("Java " + className + "." + methodName + "(" + list + ")");
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { this.className = className; }
	}
}
