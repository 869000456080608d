/*
 * Runs a countdown started by StartPause, which also makes this object the shared Instance.
 * isAlive reports whether time remains, and Update destroys the object when the time reaches zero
 * if that was asked for.
 */
using UnityEngine;

public class SliderGo : MonoBehaviour
{
    public static SliderGo Instance = null;

    private float TimeLeft;
    private bool isDestroyAtEnd;

    public void StartPause(float T, bool isDestroy)
    {
        Instance = this;
        TimeLeft = T;
        isDestroyAtEnd = isDestroy;
    }

    public bool isAlive()
    {
        return TimeLeft > 0;
    }

    void Update()
    {
        if (TimeLeft > 0)
        {
            TimeLeft -= Time.deltaTime;
            if (TimeLeft <= 0 && isDestroyAtEnd)
            {
                Destroy(gameObject);
            }
        }
    }
}
