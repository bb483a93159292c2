using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Guis : MonoBehaviour  // A MonoBehaviour class is just a class that inherits from UnityEngine.MonoBehaviour
{
    int counter = 0;
    void OnGUI() // Called when the UI is being rendered
    {
        if (GUI.Button(new Rect(0, 0, 100, 50), "Clicked: " + counter))
        {
            counter++;
        }
    }
}
