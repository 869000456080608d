using UnityEngine;
using DG.Tweening;
using DG;

public class ShowSubInv : MonoBehaviour
{
    // Start is called before the first frame update

    bool isUp;
    void Start()
    {
        isUp = false;
    }

    /// <summary>
    /// Alternates between y=-2 when up and y=-7 when down, over one second; it starts down.
    /// </summary>
    public void Swap()
    {
        if (!isUp)
        {
            transform.DOMoveY(-2f, 1f);
        }
        else {
            transform.DOMoveY(-7f, 1f);
        }
        isUp = !isUp;
    }

    // Update is called once per frame
    void Update()
    {  
    }
}
