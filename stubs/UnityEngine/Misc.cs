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

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public void SetColor(string name, Color value) => colors[name] = value;
	}

	/// <summary>No particles are drawn; the settings the game changes are kept.</summary>
	public class ParticleSystem : Component
	{
		[SerializeField]
		MinMaxCurve rate = 10;
		[SerializeField]
		float speed = 1;

		public EmissionModule emission => new EmissionModule(this);
		public MainModule main => new MainModule(this);

		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxCurve rateOverTime {
				get { return system.rate; }
				set { system.rate = value; }
			}
		}

		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public float simulationSpeed {
				get { return system.speed; }
				set { system.speed = value; }
			}
		}

		public struct MinMaxCurve
		{
			public float constant;

			public MinMaxCurve(float constant)
			{
				this.constant = constant;
			}

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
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
