using UnityEngine;
using Mirror;

public class Quit : NetworkBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// On a host both isServer and isClient are true, so both branches run.
    /// </summary>
    public void QuitActiveGame()
    {
        if (isServer)
        {
            NetworkManager.singleton.StopHost();
        }

        if (isClient)
        {
            NetworkClient.Disconnect();
            NetworkManager.singleton.StopClient();
        }
    }
}
