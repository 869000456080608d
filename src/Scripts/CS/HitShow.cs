/*
 * Shows one hit or guard indicator among its children at a time, and hides it again once the time
 * given to ShowHit has run down in Update. ShowHit maps a code to a child index: code 2 gives 2 -
 * 1 = child 1, and code 33 gives 33 / 11 + 2 = child 5.
 */
using UnityEngine;

/// <summary>
/// Shows the hit indicators: children 0-2 attack up/mid/low (codes 1/2/3), children 3-5 guard up/mid/low (codes 11/22/33).
/// </summary>
public class HitShow : MonoBehaviour
{
    private float ShowTime;

    public void ShowHit(int code, float T)
    {
        HitHide();
        int i = (code < 10) ? code - 1 : code / 11 + 2;
        transform.GetChild(i).gameObject.SetActive(true);
        ShowTime = T;
    }

    public void HitHide()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
        ShowTime = 0;
    }

    void Update()
    {
        if (ShowTime > 0)
        {
            ShowTime -= Time.deltaTime;
            if (ShowTime <= 0)
            {
                HitHide();
            }
        }
    }
}
