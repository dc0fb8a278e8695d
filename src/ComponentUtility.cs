using UnityEngine;

/// <summary>
/// Transform and GameObject helpers for the 3D tab and its pools.
/// </summary>
public static class ComponentUtility
{
	public static void AddComponentIfDoesNotExist<T>(GameObject go, ref T component) where T : Component
	{
		if (component != null)
		{
			return;
		}
		component = go.GetComponent<T>();
		if (component == null)
		{
			component = go.AddComponent<T>();
		}
	}

	public static void SetLocalPositionX(float x, Transform t)
	{
		Vector3 p = t.localPosition;
		p.x = x;
		t.localPosition = p;
	}

	public static void SetLocalPositionY(float y, Transform t)
	{
		Vector3 p = t.localPosition;
		p.y = y;
		t.localPosition = p;
	}

	public static void SetLocalPositionZ(float z, Transform t)
	{
		Vector3 p = t.localPosition;
		p.z = z;
		t.localPosition = p;
	}

	public static void SetLocalScaleX(float x, Transform t)
	{
		Vector3 s = t.localScale;
		s.x = x;
		t.localScale = s;
	}

	public static void SetLocalScaleZ(float z, Transform t)
	{
		Vector3 s = t.localScale;
		s.z = z;
		t.localScale = s;
	}

	/// <summary>
	/// Destroys every object of the array; a null array is nothing to destroy.
	/// </summary>
	public static void DestroyAllChilds(GameObject[] objects)
	{
		if (objects == null)
		{
			return;
		}
		foreach (GameObject go in objects)
		{
			if (go != null)
			{
				Object.Destroy(go);
			}
		}
	}

	/// <summary>
	/// Fills the array with count copies of the prototype, under the prototype's parent.
	/// </summary>
	public static void InstantiateArrayBasedOnPrototype(ref GameObject[] objects, GameObject prototype, int count, bool setActive, bool worldPositionStays)
	{
		objects = new GameObject[count];
		for (int i = 0; i < count; i++)
		{
			GameObject copy = Object.Instantiate(prototype);
			copy.transform.SetParent(prototype.transform.parent, worldPositionStays);
			copy.SetActive(setActive);
			objects[i] = copy;
		}
	}

	public static T[] GetComponentFromEach<T>(GameObject[] objects) where T : Component
	{
		T[] components = new T[objects.Length];
		for (int i = 0; i < objects.Length; i++)
		{
			components[i] = objects[i].GetComponent<T>();
		}
		return components;
	}

	/// <summary>
	/// Activates or hides every object of the array; a null array has nothing to change.
	/// </summary>
	public static void A(GameObject[] objects, bool active)
	{
		if (objects == null)
		{
			return;
		}
		foreach (GameObject go in objects)
		{
			go.SetActive(active);
		}
	}
}
