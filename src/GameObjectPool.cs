using UnityEngine;
using System.Collections;
using System.Collections.Generic;
// Object pool that avoids constant instantiating;
// - reuses objects that return to pool
public class GameObjectPool : MonoBehaviour {

	// prototype object to instantiate
	public GameObject prototype;

	// the stack of free gameObjects for instantiating purposes
	private Stack<GameObject> pool = new Stack<GameObject>();
	

	// method to get next free object from the pool
	public GameObject GetFromPool()
	{
		GameObject poolObject = null;
		
		// create new
		if(pool.Count == 0)
		{
			// An empty stack always instantiates a new object; the pool never limits how many
			// exist.
			poolObject = (GameObject)Instantiate(prototype);
			// set parent in pool hierarchy
			poolObject.transform.parent = this.transform;
			return poolObject;
		}
		
		// return free object
		poolObject = pool.Pop();
		return poolObject;
	}
	
	
	// method to return gameObject to pool
	public void ReturnToPool(GameObject obj)
	{
		// set pool as parent to fit for future hierarchy changing
		obj.transform.parent = this.transform;
		
		// return to pool
		pool.Push(obj);
	}
}
