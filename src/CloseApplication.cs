/*
 * Exits the running application whenever CloseApp is called, for example from a button event.
 */
using UnityEngine;

public class CloseApplication : MonoBehaviour
{
    public void CloseApp()
    {
        Application.Quit();
    }
}
