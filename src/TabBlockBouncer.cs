/*
 * Bounces a transform down and back up. bounceDepth 1 means idle; a negative depth is the current
 * Y offset, which rises back to 0 over time; exactly 0 triggers a reset to idle.
 */
using UnityEngine;

public class TabBlockBouncer : MonoBehaviour
{
    private Transform transformToBounce;

    private float bounceDepth = 1;

    private void Awake()
    {
        transformToBounce = GetComponent<Transform>();
    }

    /// <summary>
    /// Only negative strengths start a bounce; -0.3 returns to rest in about 0.3 s. Positive values
    /// just keep it idle.
    /// </summary>
    public void DoVerticalBounce(float bounceStrength)
    {
        bounceDepth = bounceStrength;
    }

    void OnEnable()
    {
        StopAllCoroutines();
        ResetBouncePosition();
    }

    void Update()
    {
        if (bounceDepth > 0)
        {
            return;
        }


        if (bounceDepth < 0)
        {
            ComponentUtility.SetLocalPositionY(bounceDepth, transformToBounce);
            bounceDepth += Time.smoothDeltaTime;
            if (bounceDepth > 0)
            {
                bounceDepth = 0;
            }
        }
        else
        {
            // Reached when the depth has just risen to 0; snaps Y back and marks the block idle.
            ResetBouncePosition();
        }
    }

    void ResetBouncePosition()
    {
        ComponentUtility.SetLocalPositionY(0, transformToBounce);
        bounceDepth = 1;
    }
    
}
