/*
 * Keeps a single GameManager alive across scene loads: the first instance claims the static field
 * and persists, and later copies destroy themselves.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour {

    public static GameManager instance;
    public int adsCounter;
    // Use this for initialization
    void Awake () {
        MakeSingleton();	
	}
    void MakeSingleton()
    {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
            
        else
            Destroy(this.gameObject);
    }
	
}
