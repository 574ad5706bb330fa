/*
 * Loads the finish scene through Netcode's scene manager when clicked.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class myscript : MonoBehaviour
{
    public void OnClicik()
    {
        NetworkManager.Singleton.SceneManager.LoadScene("FinishScene", LoadSceneMode.Single);
    }
}
