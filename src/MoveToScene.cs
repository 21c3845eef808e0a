using UnityEngine;
using UnityEngine.SceneManagement;

public class MoveToScene : MonoBehaviour {
    public string sceneName;

    // Start is called before the first frame update
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        
    }

    // ao colidir com o personaem transporta para determinada cena
    void OnTriggerEnter(Collider other) {
        // Only colliders tagged "Player" trigger the load; the scene must be in the build.
        if(other.tag == "Player") {
            SceneManager.LoadScene(sceneName);
        }
    }
}
