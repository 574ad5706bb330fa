// Stand-ins for the smaller host parts: Unity's scenes, event system and UI, TextMeshPro, Cinemachine and the Facepunch transport.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }
    public record struct Scene(string name);

    public static class SceneManager
    {
        public static readonly Dictionary<string, Action> builders = new();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        static Scene active;

        public static Scene GetActiveScene() => active;

        /// <summary>
        /// The load runs at once, building the scene from builders; Unity completes it on the next
        /// frame. An unknown name throws here, where Unity logs an error.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            foreach (var g in GameObject.all.Where(g => !g.transform.root.gameObject.kept).ToList()) Object.Destroy(g);
            active = new Scene(sceneName);
            builders[sceneName]();
            sceneLoaded?.Invoke(active, mode);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => GameObject.all.Select(g => g.GetComponent<EventSystem>()).FirstOrDefault(e => e != null);
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.UI
{
    public class Scrollbar : Component
    {
        public float value;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
        public UnityEngine.Color32 color;
    }

    public class TMP_InputField : UnityEngine.Component
    {
        public string text;
    }
}

namespace Cinemachine
{
    public class CinemachineFreeLook : UnityEngine.Component
    {
        public int Priority;
    }
}

namespace Netcode.Transports.Facepunch
{
    public class FacepunchTransport : UnityEngine.Component
    {
        public ulong targetSteamId;
    }
}
