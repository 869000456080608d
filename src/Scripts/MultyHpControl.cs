using UnityEngine;
using UnityEngine.UI;

public class MultyHpControl : MonoBehaviour
{
    int HP;
    public Image[] HPBars;

    // Start is called before the first frame update
    void Start()
    {
        foreach ( Image I in HPBars)
        {
            I.fillAmount = 0;
        }
        HP = 0;
      
    }

    public void SetHP(int h) {
        // Stores the value zero-based.
        HP = h-1 ;
    }

    // Update is called once per frame
    void Update()
    {
        // Each bar holds 4 points. For h=6: d=1 and f=2, so bar 0 shows 0.8, bar 1 shows 0.4, and
        // bars 2–3 are empty.
        int f = (HP % 4)+1;
        int d = HP / 4;
        for (int i = 0; i < 4; i++) {
            HPBars[i].fillAmount = 0.8f;
            if (i > d) {
                HPBars[i].fillAmount = 0f;
            }
        }
        HPBars[d].fillAmount = ((float)f)/5; 
    }
}
