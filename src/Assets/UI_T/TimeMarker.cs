/*
 * Places a timeline marker at a local x offset and stretches its first child horizontally by the
 * given time.
 */
using UnityEngine;

public class TimeMarker : MonoBehaviour
{
    public void SetBar(float X, float Time, bool isWithBar=true)
    {
        transform.localPosition = new Vector3(X,0,0);
        transform.GetChild(0).localScale = new Vector3(Time,1,1);
    }
    void Start()
    {

    }
    void Update()
    {
        
    }
}
