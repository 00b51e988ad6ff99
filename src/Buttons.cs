using UnityEngine;
using UnityEngine.SceneManagement;

public class Buttons : MonoBehaviour
{
    public void ButtonStart()
    {
        // A win stops time; the new level runs again.
        Time.timeScale = 1;
        // Scene indices follow the build order: 1 is the level, 0 the menu.
        SceneManager.LoadScene(1);
    }

    public void ButtonMenu()
    {
        SceneManager.LoadScene(0);
    }
}
