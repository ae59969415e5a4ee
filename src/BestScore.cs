using UnityEngine;

/// <summary>
/// Shows the current score and keeps the best score in PlayerPrefs.
/// </summary>
public class BestScore : MonoBehaviour
{
    public static BestScore Instance;

    public UILabel currentScoreLabel;
    public UILabel bestScoreLabel;

    private int bestScore;

    void Awake()
    {
        Instance = this;

        bestScore = PlayerPrefs.GetInt("bestscore", 0);
        bestScoreLabel.text = bestScore.ToString();
    }

    public void UpdateCurrentScore(int score)
    {
        currentScoreLabel.text = score.ToString();
    }

    /// <summary>
    /// The score is saved as the new best only when it is higher.
    /// </summary>
    public void SaveRecords(int score)
    {
        if (score > bestScore)
        {
            bestScore = score;
            PlayerPrefs.SetInt("bestscore", bestScore);
            bestScoreLabel.text = bestScore.ToString();
        }
    }
}
