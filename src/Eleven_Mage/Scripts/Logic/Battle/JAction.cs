/*
 * Serializable action record holding a type, donor and recipient IDs, a quantity and a flag, which
 * default to NONE, "none", 0 and false.
 */
using UnityEngine;


[System.Serializable]
public class JAction 
{
	public string IDrecipient; // Objects
	public string IDdonor;	// Objects
	public ActionType AType;
	public bool isIt;
	public int Qnty;
	public JAction()
	{
		AType = ActionType.NONE;
        isIt = false;
        IDrecipient = IDdonor = "none";
        Qnty = 0;
	}

}
