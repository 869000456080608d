/*
 * A map point that can be clicked. It stores the foe, dialog file and art for one location, keeps
 * its open flag in step with its active state, and starts the map's travel toward itself.
 */
using UnityEngine;

public class Location : MonoBehaviour
{
    public string Foe;
    public string Name;
    public string DialogFile;
    public string Params;
    public bool isOpened;
    public MapControl ParentMap;
    public Sprite Back;
    public Sprite ForeGround;
    public bool isImmortal;
    public bool isTutorial;

    // Start is called before the first frame update
    void Awake()
    {
        ParentMap = (MapControl)FindObjectOfType(typeof(MapControl));
    }

    void Start()
    {
        // A location becomes open if either isOpened or the object's active state was set in the
        // scene.
        if (isOpened)
        {
            gameObject.SetActive(true);
        }
        else
        {
            if (gameObject.activeSelf) { isOpened = true; }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Keeps isOpened and active state equal; MapControl saves isOpened as the open state.
    /// </summary>
    public void Activate(bool isA)
    {
        isOpened = isA;
        gameObject.SetActive(isA);
    }

    public void SelectMe()
    {
        ParentMap.SelectedFoe = Foe;
    }

    /// <summary>
    /// A click records the foe and starts travel, which later opens this location's dialog.
    /// </summary>
    private void OnMouseDown()
    {
        ParentMap.SelectedFoe = Foe;
        ParentMap.GoTo(this, true);
    }
}
