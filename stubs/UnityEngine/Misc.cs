// Stand-in for Unity's Camera, Material, ParticleSystem, Analytics and AndroidJavaClass (UnityEngine); not the engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main {
			get {
				foreach (Behaviour b in EngineLoop.behaviours) {
					if (b is Camera c && c.live && c.go.tag == "MainCamera") return c;
				}
				return null;
			}
		}
	}

	/// <summary>Nothing is drawn, so a colour set goes nowhere.</summary>
	public class Material : Object
	{
		public void SetColor(string name, Color value) { }
	}

	/// <summary>No particles are drawn; the settings the game changes go nowhere.</summary>
	public class ParticleSystem : Component
	{
		public EmissionModule emission => new EmissionModule();
		public MainModule main => new MainModule();

		public struct EmissionModule
		{
			public MinMaxCurve rateOverTime { get; set; }
		}

		public struct MainModule
		{
			public float simulationSpeed { get; set; }
		}

		public struct MinMaxCurve
		{
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve();
		}
	}

	/// <summary>Java classes need an Android device, which this machine lacks: calls are logged and answer defaults.</summary>
	public class AndroidJavaObject : IDisposable
	{
		internal string className;

		internal AndroidJavaObject() { }

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			CallStatic(methodName, args);
			return default(ReturnType);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaClass: " + className + "." + methodName + "(" + string.Join(", ", args) + ") - no Android device");
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			Debug.Log("AndroidJavaClass: " + className + "." + fieldName + " - no Android device");
			return default(FieldType);
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			this.className = className;
		}
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string values = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
			Debug.Log("Analytics: " + customEventName + " {" + values + "}");
			return AnalyticsResult.Ok;
		}
	}
}
