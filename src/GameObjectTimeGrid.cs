using UnityEngine;

public class GameObjectTimeGrid : MonoBehaviour {

	/// <summary>
	/// Prefab to be used as a prototype in instantiating.
	/// </summary>
	public GameObject prototype;
	/// <summary>
	/// Pool of game objects.
	/// </summary>
	public GameObject[] pool;
	
	/// <summary>
	/// Gets the pool size.
	/// </summary>
	/// <value>The size of the pool.</value>
	public int PoolSize
	{
		get
		{
			if(pool != null)
			{
				return pool.Length;
			}
			return 0;
		}
	}

	void Start()
	{
		// The prototype is hidden so only pooled copies are visible.
		prototype.SetActive(false);
	}
	/// <summary>
	/// Sets the pool size.
	/// </summary>
	/// <param name="newPoolSize">New pool size.</param>
	public void SetPoolSize(int newPoolSize)
	{
		// Old pooled objects are cleared before the new pool is built, so earlier references
		// become invalid.
		ComponentUtility.DestroyAllChilds(pool);
		ComponentUtility.InstantiateArrayBasedOnPrototype(ref pool, prototype, newPoolSize, false, false);
	}
	
	/// <summary>
	/// Sets the X positions of the pooled objects.
	/// </summary>
	/// <param name="floatArray">Float array to set the X positions from.</param>
	public void SetGameObjectXPositions(float[] floatArray, Vector3 position, Vector3 rotationEulerAngles, Vector3 localScale)
	{
		// floatArray must not be longer than the pool; extra pool objects are left where they
		// were.
		for(int i = 0; i < floatArray.Length; i++)
		{
			Transform objTransform = pool[i].transform;
			
			// Position, rotation and scale are reset first so SetLocalPositionX applies each x value to a fresh
			// transform.
			objTransform.localPosition = position;
			objTransform.localEulerAngles = rotationEulerAngles;
			objTransform.localScale = localScale;
			
			ComponentUtility.SetLocalPositionX(floatArray[i], objTransform);
			
		} // )for
	} // void SetGameObjectXPositions(float[] floatArray, Vector3 position, Vector3 rotationEulerAngles, Vector3 localScale)
}
