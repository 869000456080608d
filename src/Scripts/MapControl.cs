/*
 * Moves a traveler icon across the map toward a clicked Location at 100 units per second. On
 * arrival it sets Destination, which JGlobal watches to open that location's dialog. It also
 * copies each location's open flag to and from a DataSaver, closing locations whose non-immortal
 * foe is dead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapControl : MonoBehaviour
{
    public string MapName;
    /// <summary>
    /// Name of the last location arrived at, copied into DataSaver by JGlobal.
    /// </summary>
    public string LastLoc;

    public bool isReady;
    public Location Selected, Destination;
    public string SelectedFoe;

    public List<Location> Locs;
    public GameObject TravelerIco;
    private Vector3 StartCoord, DestCoord, Delta;
    float time,deltaT,recT;

    private bool isTraveling;
    private float DT;

    // Start is called before the first frame update

    void Awake() {
    }

    void Start()
    {
        isTraveling = false;
        Selected = null;
        Destination = null;
        isReady = true;
        deltaT = 0.01f;
        Delta = new Vector3(0, 0, 0);
        time = 0;
        DT = 0;
        // Collects every child Location, inactive ones included, and points each back to this map.
        transform.GetComponentsInChildren<Location>(true, Locs);

        LastLoc = "none";
        foreach (Location l in Locs)
        {
            l.ParentMap = this;
        }

    }

    /// <summary>
    /// Writes each location's open flag, but only when the saver has a location table.
    /// </summary>
    public void UpdateLocsToDS(DataSaver DS) {
        
        foreach (Location l in Locs)
        {
            if (DS.LocationSaver!=null) {
                DS.SaveLoc(l.Name, l.isOpened);
            }
        }
    }

    /// <summary>
    /// Resets travel state and rescans locations the same way Start does, so it works even if it
    /// runs before this map's Start.
    /// </summary>
    public void UpdateLocsFromDS(DataSaver DS)
    {
        isTraveling = false;
        Selected = null;
        Destination = null;
        isReady = true;
        deltaT = 0.01f;
        Delta = new Vector3(0, 0, 0);
        time = 0;
        DT = 0;
        transform.GetComponentsInChildren<Location>(true, Locs);
        UnitManager UM = (UnitManager)FindObjectOfType(typeof(UnitManager));

        foreach (Location l in Locs)
        {
            l.ParentMap = this;
        }

        foreach (Location l in Locs)
        {
           
            // A saved flag is applied only for names found in the table; unsaved locations keep
            // their scene state.
            if (DS.LocationSaver != null && DS.LocationSaver.ContainsKey(l.Name))
            {
                l.Activate(DS.LocationSaver[l.Name]);
                Debug.Log(l.Name+" activated");
            }

            // After any saved flag, a location whose non-immortal foe has HP at 0 or below is
            // closed.
            if (!l.isImmortal)
            {
                Unit F = UM.GetUnitByName(l.Foe);
                if (F.HP <= 0)
                {
                    l.Activate(false);
                }
            }

        }

        // Writes the corrected flags back, so closures from dead foes are saved too.
        UpdateLocsToDS(DS);

    }


    /// <summary>
    /// Arrives at the first location with a matching name; an unknown name such as "none" does
    /// nothing.
    /// </summary>
    public void GoToInstant(string L, bool isOpenDialog = true) {
        foreach (Location l in Locs) {
            l.ParentMap = this;
            if (l.Name.Equals(L)) {
                GoToInstant(l, isOpenDialog);
                break;
            }
        }
    }

    /// <summary>
    /// Always records LastLoc. With isOpenDialog it sets Destination and the foe for JGlobal;
    /// without it, it only snaps the icon into place.
    /// </summary>
    public void GoToInstant(Location L, bool isOpenDialog = true)
    {
        
        if (L != null) {
            LastLoc = L.Name;
            Debug.Log("Arrived");
            Destination = null;
            Selected = null;
            if (isOpenDialog)
            {
                Destination = L;
                isTraveling = false;
                SelectedFoe = L.Foe;
            }
            else
            {
                TravelerIco.transform.localPosition = L.transform.localPosition;
            }
        }
    }

    /// <summary>
    /// Travel starts here, and arrival is handled later in Update.
    /// </summary>
    public void GoTo(Location L, bool isOpenDialog = true)
    {
        if (L != null)
        {
            isTraveling = true;
            StartCoord = TravelerIco.transform.localPosition;
            DestCoord = L.transform.localPosition;
            Delta = DestCoord - StartCoord;
            Delta.z = 0;
            // Travel time is distance over 100, and Delta becomes the velocity, e.g. 250 units
            // take 2.5 s at 100 units per second. At zero distance Delta stays zero and arrival
            // happens on the next frame.
            time = Delta.magnitude/100;
            if (time > 0)
                Delta = Delta / (time);
            Selected = L;
        }
    }

        // Update is called once per frame
    void Update()
   { if (Locs==null) { transform.GetChild(0).GetComponentsInChildren<Location>(true, Locs); } 
        DT = Time.deltaTime;
        if (isTraveling) {
            // Once time runs out, the next frame arrives at Selected with a dialog, because
            // GoToInstant defaults to opening one.
            if (time <= 0) {
                GoToInstant(Selected);
            }
            if (time > 0)
            {
                isTraveling = true;
                time-=DT;
                if (TravelerIco!=null)
                    TravelerIco.transform.localPosition += Delta * DT;
            }
        }
    }

}
