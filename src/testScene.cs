/*
 * Scene harness for platform experiments. Start logs the renderer bounds of the placed platform
 * and of a fresh platformPrefab instance, then shows the check point. testPerfectPoint and test
 * build combo holders and platform runs on demand.
 */
using MusicTwist.UI;
using UnityEngine;
using UnityEngine.UI;

public class testScene : MonoBehaviour
{
    [SerializeField]
    private GameObject platformPrefab;

    public GameObject platform;

    public GameObject comboHolderPrefab;
    public GameObject perfectPoint;
    public GameObject player;

    public GameObject checkPoint;

    int[] rotation = new int[] { 0, 1, -1, 1, 1, 1, 1, 1, 1 };
    int[] size = new int[] { 3, 4, 4, 5, 6, 7, 8, 9, 10 };

    // Use this for initialization
    void Start()
    {
        Vector3 boxSize = platform.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().bounds.size;
        Debug.LogError(boxSize.x + "," + boxSize.y + "," + boxSize.z);

        var rock = Instantiate(platformPrefab);
        Vector3 rockSize = rock.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().bounds.size;
        Debug.LogError(rockSize.x + "," + rockSize.y + "," + rockSize.z);

        checkPoint.GetComponent<EndlessCheckPoint>().show();
    }

    public void testPerfectPoint()
    {
        // The holder sits 0.01 above the top cube's upper face: a cube at local y 1 with height
        // 0.5 puts it at 1 + 0.25 + 0.01 = 1.26. It starts hidden.
        Transform comboHolder = Instantiate(comboHolderPrefab, platform.transform, false).transform; ;
        Transform topCube = platform.transform.GetChild(0);
        float height = topCube.GetChild(0).GetComponent<Renderer>().bounds.size.y;
        Vector3 point = new Vector3(0, topCube.localPosition.y + height / 2 + 0.01f, 0);
        comboHolder.localPosition = point;
        comboHolder.name = "ComboHolder";
        comboHolder.gameObject.SetActive(false);
        platform.GetComponent<AnimationCube>().DoPosition();
    }

    public void testParticle()
    {
    }

    public void test()
    {
        float z = -1;
        float rot = 0;
        // Lays nine platforms end to end along z, one per entry of rotation and size, starting at
        // -1. Size 3 centers at 0.5 and moves z to 2, then size 4 centers at 4.
        for (int i = 0; i <= 8; i++)
        {
            var newPlatform = Instantiate(platformPrefab);
            newPlatform.transform.SetParent(transform, true);
            newPlatform.SetActive(true);

            newPlatform.transform.position = new Vector3(0, 0, z + size[i] / 2f);
            Vector3 scale = newPlatform.transform.GetChild(0).localScale;
            scale.z = size[i];
            newPlatform.transform.GetChild(0).localScale = scale;
            z += size[i];

            newPlatform.transform.GetChild(0).gameObject.SetActive(true);
            newPlatform.transform.GetChild(0).GetChild(2).gameObject.SetActive(false);

            // Rotation about z builds up in 45-degree steps, giving 0, 45, 0, 45, 90 and so on up
            // to 270 for the last platform.
            rot += rotation[i] * 45;
            newPlatform.transform.eulerAngles = new Vector3(0, 0, rot);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
