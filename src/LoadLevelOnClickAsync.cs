using System.Collections;
using UnityEngine;

/// <summary>
/// Very simple script that loads specified level when OnClick event gets triggered.
/// </summary>

[AddComponentMenu("NGUI/Examples/Load Level On Click Async")]
public class LoadLevelOnClickAsync : MonoBehaviour
{
	public string levelName;

	void OnClick ()
	{
		if (!string.IsNullOrEmpty(levelName))
		{
			StartCoroutine(LoadNewLevel());
		}
	}

    /// <summary>
    /// The label animation and the wait both run only when a LoadingScreen exists.
    /// </summary>
    IEnumerator LoadNewLevel()
    {
        AsyncOperation async = Application.LoadLevelAsync(levelName);

        if (LoadingScreen.Instance)
        {
            StartCoroutine(LoadingScreen.Instance.LabelUpdate());
            yield return async;
        }
    }
}
