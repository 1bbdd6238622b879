/*
 * Activates the level object indexed by the saved LevelNumber.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    public GameObject[] levels;

    void Start()
    {
        levels[(PlayerPrefs.GetInt("LevelNumber"))].SetActive(true);
    }
}
