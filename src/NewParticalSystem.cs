/*
 * Spawns a burst of particle objects each time the component is enabled. It picks
 * amountOfParticles prefabs at random from particals and parents them to this transform. Each one
 * gets a random start velocity and lifetime plus the shared motion settings. The items move, fade
 * and destroy themselves when disabled, so disabling and re-enabling this object replaces the
 * burst.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 108,114

public class NewParticalSystem : MonoBehaviour
{
    public GameObject[] particals;

    [Range(0f, 50f)]
    public int amountOfParticles = 20;

    [Range(-100f, 100f)]
    public int xStartingSpeed = 20;

    [Range(-100f, 100f)]
    public int yStartingSpeed = 20;

    [Range(0f, 3f)]
    public float rotationSpeed = 0.5f;

    [Range(0f, 10f)]
    public float xSpeed = 1f;

    [Range(0f, 10f)]
    public float ySpeed = 2f;

    [Range(0f, 10f)]
    public float scaleSpeed = 3f;

    [Range(0f, 10f)]
    public float transparentSpeed = 2f;

    [Range(-100f, 100f)]
    public int fallingSpeed = 25;

    [Range(0f, 5f)]
    public float lifeSecondsMin = 0.1f;

    [Range(0f, 5f)]
    public float lifeSecondsMax = 1f;

    private void OnEnable()
    {
        System.Random random = new System.Random();
        for (int i = 0; i < this.amountOfParticles; i++)
        {
            int index = random.Next(this.particals.Length);
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.particals[index]);
            gameObject.transform.SetParent(base.transform);
            gameObject.transform.localScale = Vector3.one;
            NewParticalSystemItem component = gameObject.GetComponent<NewParticalSystemItem>();
            // Random.Next excludes its upper bound, so with xStartingSpeed 20 the start x ranges
            // from -20 to 19.
            int startX = random.Next(-1 * this.xStartingSpeed, this.xStartingSpeed);
            int startY = random.Next(-1 * this.yStartingSpeed, this.yStartingSpeed);
            // Lifetime is drawn in hundredths between the two limits. With min 0.1 and max 1,
            // Next(0, 90) gives 0.10 to 0.99 seconds.
            float lifeTime = (float)random.Next(0, (int)(this.lifeSecondsMax * 100f - this.lifeSecondsMin * 100f)) * 0.01f + this.lifeSecondsMin;
            component.Set(startX, startY, lifeTime, this.rotationSpeed, this.xSpeed, this.ySpeed, this.scaleSpeed, this.transparentSpeed, this.fallingSpeed);
        }
    }
}
