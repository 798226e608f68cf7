using UnityEngine;


public class GetPluginVersionScript : MonoBehaviour
{

	GameObject Text;

	// Use this for initialization
	void Start()
	{
		// Needs an active object named PluginVersionText with a Text component, otherwise the next
		// line throws.
		Text = GameObject.Find("PluginVersionText");
		Text.GetComponent<UnityEngine.UI.Text>().text = IronSource.pluginVersion();

	}

	// Update is called once per frame
	void Update()
	{

	}
}
