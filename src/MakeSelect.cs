using UnityEngine;

/// <summary>
/// Shows the game-over panel when the game ends.
/// </summary>
public class MakeSelect : MonoBehaviour
{
    public static MakeSelect Instance;

    public GameObject gameOverPanel;

    void Awake()
    {
        Instance = this;
    }

    public void ShowGameOver()
    {
        gameOverPanel.SetActive(true);
    }
}
