/*
 * Starting the component runs Init once, from Unity's Start callback.
 */
using UnityEngine;

public class Notifications : MonoBehaviour {
    void Start () {		
		Init ();
	}

	void Init () {
    }
}
