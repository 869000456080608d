/*
 * Counts down a wait taken from PlayerPrefs while showing the time left. It then heals each unit
 * under 4 HP by one point and loads the saved scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LooseWait : MonoBehaviour
{
    private long TimeWait;
    public Text TimeLeft;

    // Start is called before the first frame update
    void Start()
    {
        // Hours and minutes are combined into minutes, then seconds; the defaults of 10 h and 1
        // min give 601 minutes, or 36060 s.
        TimeWait = PlayerPrefs.GetInt("MinutesWait",1)+ PlayerPrefs.GetInt("HoursWait",10)*60;
        TimeWait = TimeWait * 60;
        StartCoroutine(Waiter());

    }
    
    IEnumerator Waiter() {
        int Hx, Mx,Sx;
        while (TimeWait > 0) {
            yield return new WaitForSeconds(1f);
            TimeWait--;

            // Splits the seconds, e.g. 3725 gives 1 h, 62-60 = 2 min and 3725-120-3600 = 5 s,
            // shown as 1:2:5 without zero padding.
            Hx = (int)TimeWait / 3600;
            Mx = (int)((TimeWait / 60) - Hx * 60);
            Sx = (int)(TimeWait - Mx * 60 - Hx * 3600);
            TimeLeft.text = "Time Left\n "+Hx+":"+Mx+":"+Sx;
        }

        // A default scene name is used when none was stored.
        string LastScene = PlayerPrefs.GetString("LastScene","JTestMap1");
        UnitManager UM = (UnitManager)FindObjectOfType(typeof(UnitManager));
        foreach (Unit U in UM.Units) {
            if (U.HP < 4)
                U.HP++;
        }
        
        SceneManager.LoadScene(LastScene);
    }

    /// <summary>
    /// Subtracts M minutes in seconds; the loop ends on its next check once the total reaches zero
    /// or below.
    /// </summary>
    public void SpeedUp(int M)
    {
        TimeWait -= M*60;
    }

    // Update is called once per frame
    void Update()
    {
        
        
    }

}
