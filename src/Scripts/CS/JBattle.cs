/*
 * Runs a real-time duel between Player and Foe. Update drives a time gauge that rises during the
 * player's turn and falls during the foe's, while moves spend action points, start short attack
 * countdowns and resolve through HitResult and UnitFirstHits into wounds, clashes or turn swaps.
 * Foe moves come from markers built each round from a CR-based move table and fired as the falling
 * gauge sweeps back across them. Close clashes build rage tokens and can open a timed button-mash
 * pause that Update settles. Start must run before InitBattle, and zero HP leads through
 * CheckDeath to the loot screen and EndFight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Component that controls everything that happens in battles.
/// </summary>
public class JBattle : MonoBehaviour
{
	public Text Msg;
	public Unit Player;
	public Unit Foe;

    /// <summary>
    /// Structure that holds generalized data about ongoing battle
    /// </summary>
    public class BattleSpecs
    {
        public int RageTokens;
        public int AP;

        /// <summary>
        /// New sides start with 4 AP and one rage token; InitBattle later drops AP to 1.
        /// </summary>
        internal BattleSpecs()
        {
            AP = 4;
            RageTokens = 1;
        }

        /// <summary>
        /// Clamps both counters to 0..6, e.g. AP 8 becomes 6 and -1 becomes 0; it runs only at turn
        /// ends, so values can stray outside that range in between.
        /// </summary>
        public void Limit()
        {
            AP = Min(6, Max(AP, 0));
            RageTokens = Min(6, Max(RageTokens, 0));
        }
    }

    /// <summary>
    /// Attack marker record: First is the marker object, Second its time offset on the gauge, t the
    /// foe move index passed to FoeMachine, and isUsed whether that move already fired during this
    /// sweep.
    /// </summary>
    public class Triplet<T1, T2>
    {
		internal Triplet(T1 f, T2 s)
		{
			First = f;
			Second = s;
            this.t = 0;
            isUsed = false;
        }

        internal Triplet(T1 f, T2 s, int TT)
        {
            First = f;
            Second = s;
            this.t = TT;
            isUsed = false;
        }

        public T1 First { get; set; }
        public T2 Second { get; set; }
        public int t { get; set; }
        public bool isUsed { get; set; }
    }

    /*============================================================*/
    // Info of both combatants
    /*============================================================*/
	BattleSpecs PlayerBS;					//Battle stats of a Player
	BattleSpecs FoeBS;						//Battle stats of a Foe
	float TimeGauge;						//Time to control the turns, can be both negative and positive
	float APGrow;							//Time gauge to increase number of neccessary hits

    /*===========================================================*/
    // Battle timings
    /*===========================================================*/
public	float MaxTime;                          //External timer limit of turns
	float MaxPause;                         //Current maxmum pause time (depends on progress of QTE)
    public  float MaxPauseDefault;              //Value to turn the curtain back after the end of the QTE
	int MaxAttacks;							//Current maximum allowed attacks in a turn
	bool isPlayerTurn;						//Flag that showes whose turn is it
 	bool isPaused;                          //Flag that turns on/off pause
 	/// <summary>
 	/// When set, Update only counts MicroPause down, freezing the gauge and input after each
 	/// resolved hit.
 	/// </summary>
 	bool isMicroPause;
	float PlayerRageGrow;					//Plyaer progress of rage charging
	float FoeRageGrow;						//Foe progress of the rage charging
    bool isPlayerFient;

    /*=========================================================*/
    // Guard descriptors
    /*=========================================================*/
	GUARD PlayerG;							//Main battle flag of Player
	GUARD FoeG;								//Main battle flag of a Foe
	int points;

    /*========================================================*/
    // UI things
    /*========================================================*/
public 	Image TimeBar;							//Multipurpose time bar/gauge
public  MultyHpControl PHPBar;                  //Component tobe controlled in HP bars of a Player
public  MultyHpControl FHPBar;                  //Component tobe controlled in HP bars of a Foe
public 	APRTBars Aprtbar;				        //Component to handle AP/RT indication
public  Image PauseBar;                         //Main component of the QTE
public	Image LastHitBar;	                    //UI element to show current progress of QTE
public  Image RageBar;                          //Progress of rage

    //=======================================================//
    // Battle Messaging
    //=======================================================//
 	List<string> MessagesList;

    //========================================================//
    // Action indicators
    //========================================================//
public	GameObject PlayerActionMark;			//Prefab to make Attack-time marks of Player
public	GameObject FoeActionMark;				//Prefab to make Attack-time marks of a Foe
	public GameObject SidePanel;                //Curting gameobject to control things
public  GameObject LootScreen;                  //Loot printing screen
public  Text ResText;                           //Text for the loot printing screen
public  Text RageCountText;

    /// <summary>
    /// Foe move markers for the current round, rebuilt by EndFoeTurn and emptied by KillActions.
    /// </summary>
    List<Triplet<GameObject, float>> AttackTimeMarks;
	float PlayerDefSpeed;
	float FoeDefSpeed;

    public ParticleSystem WaistedPS;
    public ParticleSystem WaistedPSFoe;
    public 	ParticleSystem BleedPS;
    public ParticleSystem SpellPS;

    /*================================================================*/
    // Internal variables
    /*================================================================*/
    float PlayerTiming;
    float FoeTiming;
	/// <summary>
	/// Length in seconds of one attack window: it sets the attack countdowns, marker windows, the
	/// hit micro-pause and the close-hit limit for lasthitdelta.
	/// </summary>
	float attspan;
	Triplet<GameObject, float> MarkNum;

    /// <summary>
    /// Return codes of UnitFirstHits, which also returns 0 for a clash and 2 when nothing lands.
    /// </summary>
    const int YOU = 1, FOE = -1;
	float PlayerAction;
	float FoeAction;
	int CR;									    //Foe Challenge rating
	int[] FoeDNA;							    //Array of predefined moves of a foe
	float BlockState;
	public bool isOver;
	bool isEndScreen;
	/// <summary>
	/// Seconds left in the current pause; Update resolves the rage QTE once it drops below zero.
	/// </summary>
	float Pause;
	float MicroPause;
	/// <summary>
	/// Rage QTE meter, raised by C presses and rage tokens, drained by half a unit per second while
	/// paused, and compared with fractions of MaxPause.
	/// </summary>
	float RageQTE;
	/// <summary>
	/// Seconds since the last move; reset to 0 by every button press or foe move and snapped to
	/// MaxTime once it passes attspan.
	/// </summary>
	float lasthitdelta;
	/// <summary>
	/// Clash heat: +0.4 per close clash, capped at 1 and decaying 0.1 per second; a rage QTE needs
	/// 0.7.
	/// </summary>
	float QTEThres;
	/// <summary>
	/// Battle copies of HP, including +1 per armor charm, that the fight reduces; EndFight writes
	/// them back.
	/// </summary>
	int PHP;
	int FHP;

    //==============================================================//
    // Flavour
    //==============================================================//
public 	AudioClip Aim;
public	AudioClip Wound;
public	AudioClip Hit;
public  AudioClip Use;
public  GameObject RageToken;

    public GameObject DragButton;

public	Transform PlayerHits;
public	Transform FoeHits;
	HitShow PlayerHS;
	HitShow FoeHS;
    Sequence FoeSeq;

    //=========================================================//
    // New trying
    //==========================================================//
    public Animator Battle_anims;
    public Animator[] Buttons;

    //========================================================//
    // Helpers
    //========================================================//
    public static int Min(int a, int b) { return (a <= b) ? a : b; }
    public static int Max(int a, int b) { return (a >= b) ? a : b; }
    /// <summary>
    /// Sums x rolls of a six-sided die, e.g. x = 2 gives 2 to 12.
    /// </summary>
    int xdy(int x = 1, int y = 6)
    {
        int rez = 0;

        for(int i = 0; i < x; i++)
        {
            rez += UnityEngine.Random.Range(1, 7);
        }

        return rez;
    }

    /// <summary>
    /// Cleans everything with ending animation. Yeah
    /// </summary>
    public void EndFight()
    {
        WaistedPS.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        WaistedPSFoe.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        BleedPS.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        Player.AnmPlay("ResetAll");
        Foe.AnmPlay("ResetAll");

        // Taking the smaller value drops the armor bonus but keeps losses: HP 5 with one armor
        // charm fights at 6, so ending at 4 leaves 4 while ending unhurt at 6 leaves 5.
        Player.HP = Mathf.Min(PHP, Player.HP);//the HP of worn armor ends with the fight
        Foe.HP = Mathf.Min(FHP, Foe.HP);

        PlayerBS.RageTokens = 0;
        FoeBS.RageTokens = 0;

        TimeGauge = 0;

        Foe.ParentBack();
        Player.ParentBack();

        // Leftover foe markers are destroyed before every tween is killed and completed.
        KillActions(AttackTimeMarks);
        DOTween.KillAll(true);

        isOver = true;
    }




    private void SetPause(float T, bool isShowCurtain = false)
    {
        // A positive T starts a pause of T seconds with Pause and MaxPause both at T so the bars
        // start full; zero or less unpauses. The side panel curtain slides in or out over 0.3 s.
        if (T > 0)
        { isPaused = true; }
        else { isPaused = false; }

        MaxPause = T;
        Pause = T;

        if(isShowCurtain) { SidePanel.transform.DOMoveY(0, 0.3f); }
        else { SidePanel.transform.DOMoveY(19, 0.3f); }
    }

    /// <summary>
    /// Setting up and well, outputting loot UI.
    /// </summary>
    private void LootScreenSide()
    {
        // Reuses the pause branch of Update to hold the battle still while the results show.
        isPaused = true;

        int G;
        // The foe counts as winner whenever the player is at zero, even if both died.
        if (PHP <= 0)
        {
            ResText.text = Foe.Name + " wins.";
            G = Player.GetGold();
            // Integer division: a player with 100 gp loses 33.
            G = G / 3;
            ResText.text += "\n-" + G + "gp";
            Player.RemoveGold(G);
            Foe.AddGold(G);
        }
        else 
        {
            int m = Foe.GetGold();
            ResText.text = "Player wins!";
            ResText.text += "\n+" + m + "gp";

            // The winner takes every item stack in full, with its count, plus all the foe's gold.
            List<string> SP = Foe.GetItems();

            foreach (string item in SP)
            {
                ResText.text += "\n " + item;
                int q = Foe.GetCount(item);
                Foe.RemoveItem(item, q);
                Player.SpawnItem(item, q);
            }
            
            Player.AddGold(m);
            Foe.RemoveGold(m);
        }

        Pause = 120;
        MaxPause = 120;
        // The loot panel waits 3 s, slides in, stays Pause - 10 = 110 s, slides out and then calls
        // EndFight.
        Sequence LS = DOTween.Sequence();
        
        LS.AppendInterval(3);
        LS.Append(LootScreen.transform.DOMoveX(-3, 0.3f));
        LS.AppendInterval(Pause - 10);
        LS.Append(LootScreen.transform.DOMoveX(19, 0.3f));
        LS.AppendCallback(EndFight);
        LS.Play();
    }




    /// <summary>
    /// Initializes values and starts battle.
    /// </summary>
    public void InitBattle()
    {
        // Needs Start to have built MessagesList and both BattleSpecs first.
        ClearLog();
        isPaused = true;
        isPlayerTurn = true;

        // HP is copied before charms are counted, so armor bonuses exist only for this fight.
        PHP = Player.HP;
        FHP = Foe.HP;

        FoeBS.AP = 1;
        PlayerBS.AP = 1;
        isOver = false;

        PlayerAction = 0;
        FoeAction = 0;
        TimeGauge = 0;

        CR = Foe.JU.CR;
        // At least one attack per turn, even when CR is 0.
        MaxAttacks = Max(CR, 1);
        // Must follow the CR and MaxAttacks update, because the moves are drawn from CR's row and
        // MaxAttacks sets how many.
        RebuildDNA();

        PauseBar.fillAmount = 0;
        // Splits the turn into MaxAttacks*2+1 windows, capped at 1 s: MaxTime 6 with 2 attacks
        // gives 1.2, clipped to 1.
        attspan = MaxTime / (MaxAttacks * 2 + 1);
        attspan = Mathf.Min(attspan, 1);
        PlayerTiming = attspan;
        FoeTiming = attspan;

        // Starts as no recent hit, so the first clash is not counted as close.
        lasthitdelta = MaxTime;

	    PlayerHS = PlayerHits.GetComponent<HitShow>();
        FoeHS = FoeHits.GetComponent<HitShow>();

        isEndScreen = false;
        // Overrides the isPaused set above and hides the curtain.
        SetPause(0, false);

        //================================================//
        // Recalculate charms of wore items
        //================================================//
        bool isBlock = false;
        bool isWeapon = false;

        foreach (PocketItem s in Player.WearedSlots)
        {
            // Charms are a comma-separated list; each armor entry adds one battle HP, while block
            // and weapon only unlock buttons. Only the player's items unlock buttons; the foe's
            // items only add armor.
            string[] CH = s.Charms.Split(new char[] { ',' });
            foreach (string ss in CH)
            {
                if (ss.Equals("block")) { isBlock = true; }
                if (ss.Equals("weapon")) { isWeapon = true; }
                if (ss.Equals("armor")) { PHP += 1; }
            }
        }

        foreach (PocketItem s in Foe.WearedSlots)
        {
            string[] CH = s.Charms.Split(new char[] { ',' });
            foreach (string ss in CH)
            {
                if (ss.Equals("armor")) {FHP += 1; }
            }
        }

        //=================================================
        // Hide block button
        //=================================================
        if (!isBlock)
        {
            Buttons[3].SetTrigger("Hide");
            Buttons[3].transform.parent.GetComponent<Button>().enabled = false;
        }
        else
        {
            Buttons[3].SetTrigger("UnHide");
            Buttons[3].transform.parent.GetComponent<Button>().enabled = true;
        }

        //==================================================
        // Hide attack buttons
        //==================================================
        if (!isWeapon)
        {
            Buttons[0].SetTrigger("Hide");
            Buttons[0].transform.parent.GetComponent<Button>().enabled = false;
            Buttons[2].SetTrigger("Hide");
            Buttons[2].transform.parent.GetComponent<Button>().enabled = false;
        }
        else
        {
            Buttons[0].SetTrigger("UnHide");
            Buttons[0].transform.parent.GetComponent<Button>().enabled = true;
            Buttons[2].SetTrigger("UnHide");
            Buttons[2].transform.parent.GetComponent<Button>().enabled = true;
        }
    }




    /// <summary>
    /// Hax method to build a DNA sample
    /// </summary>
    private void RebuildDNA()
    {
        // Rows are CR 1 to 4 and values are FoeMachine move indices (0 up, 1 mid, 2 low, 4 spell,
        // 5 random), so CR must be 1..4 here.
        int[,] MovesByCR = { {1,1,1,1,1 },
                             {1,4,1,4,1 },
                             {0,1,2,4,0 },
                             {0,1,2,4,5 }
                           };


        // An existing array is reused, so its length must be at least MaxAttacks; Start creates
        // one of 10.
        if (FoeDNA == null)
        {
            FoeDNA = new int[MaxAttacks];
        }

        for (int i = 0; i < MaxAttacks; i++)
        {
            // Each slot picks one of the five columns of CR's row uniformly, so at CR 2 a slot is
            // mid with chance 3/5 and spell with 2/5.
            FoeDNA[i] = MovesByCR[CR - 1, UnityEngine.Random.Range(0, 5)];
        }
    }




    /// <summary>
    /// Setting initial action values
    /// </summary>
    private void SwapSide(bool isRight = true)
    {
        // isRight true hands the turn to the player.
        isPlayerTurn = isRight;
        Player.AnmPlay("isDefing");
        Foe.AnmPlay("isDefing");
        // Stopping the countdowns and clearing guards and action timers keeps a move from the old
        // turn from resolving after the swap.
        StopHitCoroutines();
        PlayerG = GUARD.NONE;
        FoeG = GUARD.NONE;
        PlayerAction = 0;
        FoeAction = 0;
    }



    
    public void CheckDeath()
    {
        if (PHP <= 0 || FHP <= 0)
        {
            // isEndScreen makes this run once per fight; both death triggers fire if both sides
            // reach zero together.
            if (!isEndScreen)
            {
                if (PHP <= 0)
                {
                    Battle_anims.SetTrigger("PlayerDeath");
                }

                if (FHP <= 0)
                {
                    Battle_anims.SetTrigger("FoeDeath");
                }

                isEndScreen = true;
                LootScreenSide();
                // A zero gauge sits inside 0..MaxTime, so Update's turn-end checks do not fire
                // while the loot screen shows.
                TimeGauge = 0;
            }
        }
    }




	void Start()
	{
        #region INITS
        // Creates the lists and BattleSpecs that InitBattle, Update and the hit logic use; CR 1
        // and a 10-slot move array are defaults until InitBattle runs.
        CR = 1;
		isPaused = false;
		isPlayerTurn = true;
		isEndScreen = false;
		TimeGauge = 0;

        FoeDNA = new int[10];

		MessagesList = new List<string>();
        AttackTimeMarks = new List<Triplet<GameObject, float>>();
        
        PlayerBS = new BattleSpecs();
        FoeBS = new BattleSpecs();
        #endregion
    }



    /// <summary>
    /// Kill attacks in CAPS
    /// </summary>
    /// <param name="LL">List of attack markers</param>
    private void KillActions(List<Triplet<GameObject, float>> LL)
    {
        foreach(Triplet<GameObject, float> What in LL)
        {
            Destroy(What.First);
        }

        LL.Clear();
        // Kills FoeSeq with completion after the markers are gone.
        FoeSeq.Kill(true);
    }

    /// <summary>
    /// Generate attacks in CAPS
    /// </summary>
    /// <param name="LL">List of attacks markers</param>
    /// <param name="M">Marker gameobject (pregab)</param>
    private void GenFoeActions(List<Triplet<GameObject, float>> LL, GameObject M)
    {
        // The foe gets one marker per available AP, up to MaxAttacks.
        int N = Mathf.Min(MaxAttacks, FoeBS.AP);

        // Markers start half a slot in and step one slot apart across N+1 equal slots: MaxTime 6
        // and N = 2 give 2 s slots and offsets 1 and 3.
        float xgamble = MaxTime / (N + 1);
        float offset = xgamble / 2;
        // Converts seconds to bar units, 400 per full MaxTime.
        float g = 400 / MaxTime;

        for (int i = 0; i < N; i++)
        {
            float tss = xgamble * UnityEngine.Random.Range(0.7f, 1f);

            GameObject G = Instantiate(M);
            G.transform.SetParent(M.transform.parent);
            G.transform.localScale = new Vector3(1, 1, 1);
            G.GetComponent<TimeMarker>().SetBar((MaxTime - offset) * g, attspan / MaxTime, true);
            // Markers start hidden; Update shows each one when the player's rising gauge reaches
            // it.
            G.SetActive(false);
            // FoeDNA[i] becomes the move this marker triggers, so FoeDNA needs at least N entries.
            LL.Add(new Triplet<GameObject, float>(G, offset, FoeDNA[i]));
            offset += xgamble;
        }
    }




    private void ReducePlayerHP()
    {
        PHP--;
        // The bleed effect starts at 2 HP or less; CheckEffects stops it once HP rises above 2.
        if(PHP <= 2 && !BleedPS.isPlaying)
        {
            BleedPS.Play();
        }
        CheckDeath();
    }
    private void ReduceFoeHP() 
    {
        FHP--;
        CheckDeath();
    }
    private void ClearLog()
    {
        MessagesList.Clear();
        Msg.text = string.Empty;
    }
    /// <summary>
    /// Controls dialog message box.
    /// </summary>
    /// <param name="sm">Messaging string</param>
    private void UpfillText(string sm)
    {
        Msg.text = string.Empty;
        MessagesList.Add(sm);
        // Keeps only the five newest messages and rebuilds the box oldest first.
        while (MessagesList.Count > 5) { MessagesList.RemoveAt(0); }
        foreach (string lx in MessagesList)
        {
            Msg.text += lx + "\n";
        }
    }


    private void ChargeFoe()
    {
        FoeBS.AP--;
        // AP is spent on every move, but only the first move starts a countdown; later moves
        // during it only change FoeG, and the last guard set is the one judged.
        if(foeHitcorout == null)
        {
            foeHitcorout = foeHit();
            StartCoroutine(foeHitcorout);
        }
        else { Debug.LogWarning("Hitting"); }
    }
    void FoeMachine(GUARD G)
    {
        // Maps a guard onto a move index by its enum value minus one.
        FoeMachine((int)G - 1);
    }
    public void FoeMachine(int i)
    {
        // Random target
        if (i == 5) {i = UnityEngine.Random.Range(0, 4);}
        // Any foe move counts as a fresh hit for the close-clash check.
        lasthitdelta = 0;

        // Needs AP; indices above 5 are ignored, while negative ones fall to default and still
        // spend an AP.
        if (FoeBS.AP > 0 && i < 6)
        {

            switch (i)
            {
                case 0: //Up
                    {
                        FoeG = GUARD.RAISE;
                        if (!isPlayerTurn) { FoeHS.ShowHit(1, attspan); }
                        else FoeHS.ShowHit(11, attspan);

                        break;
                    }
                case 1: //Mid
                    {
                        FoeG = GUARD.MID;
                        if (!isPlayerTurn) { FoeHS.ShowHit(2, attspan); }
                        else { FoeHS.ShowHit(22, attspan); }
                        break;
                    }
                case 2: //Low
                    {
                        FoeG = GUARD.LOW;
                        if (!isPlayerTurn) { FoeHS.ShowHit(3, attspan); }
                        else { FoeHS.ShowHit(33, attspan); }
                        break;
                    }
                case 4: //Spell
                    {
                        FoeG = GUARD.SPLL;
                        SpellPS.Play();
                        break;
                    }
                case 3: //Block
                    {
                        FoeG = GUARD.RET;
                        Foe.AnmPlay("isB");
                        break;
                    }
                default:
                    {
                        FoeG = GUARD.NONE;
                        break;
                    }
            }

            ChargeFoe();
        }
    }




    /// <summary>
    /// Control things when player pressing rage token button.
    /// </summary>
    public void UseRage()
    {
        if (PlayerBS.RageTokens > 0)
        {
            // One token adds MaxPause/0.3: with MaxPause 4 that is about 13.3, far past the 90%
            // mark of 3.6, so it reaches the Trampled band unless drained.
            RageQTE += (MaxPause/ 0.3f);
            PlayerBS.RageTokens--;
        }
    }
    private void ChargePlayer()
    {
        // Same rule as ChargeFoe: AP is spent per press and a running countdown is not restarted.
        PlayerBS.AP--;
        if(playerHitcorout == null)
        {
            playerHitcorout = playerHit();
            StartCoroutine(playerHitcorout);
        }
    }




    // Method to handle action attack buttons
    // 0 - up
    // 1 - right
    // 2 - low
    // 3 - bloc
    public void JoyButtons(int i)
    {
        // Every call, even one that spends nothing, counts as a fresh hit for the close-clash
        // check.
        lasthitdelta = 0;
        // Control timing
        if (isPlayerTurn && i == 99)
        {
            // Ending the turn early starts the foe's sweep from a lower gauge, so markers the
            // gauge never reached stay hidden and do not fire.
            EndPlayerTurn();
        }

        // Control QTE
        if (isPaused && i == 5)
        {
            // A QTE press is worth 0.15 of the meter.
            RageQTE += 0.15f;
        }

        // DEVIL INPUT
        if (i == 6)
        {
            // Shortcut that ends the fight as a player win.
            FHP = 0;
            PHP = 2;
            CheckDeath();
        }

        AudioManager.Instance.PlaySound(Use);

        // Index 4 and negative values reach default, which sets NONE and still spends an AP.
        if (PlayerBS.AP > 0 && i < 5)
        {
            switch (i)
            {
                case 0: //up
                    {
                        PlayerG = GUARD.RAISE;
                        if (isPlayerTurn) { PlayerHS.ShowHit(1, attspan); }
                        else PlayerHS.ShowHit(11, attspan);
                        break;
                    }
                case 1: //mid
                    {
                        PlayerG = GUARD.MID;
                        if (isPlayerTurn) { PlayerHS.ShowHit(2, attspan); }
                        else { PlayerHS.ShowHit(22, attspan); }
                        break;
                    }
                case 2: //low
                    {
                        PlayerG = GUARD.LOW;
                        if (isPlayerTurn) { PlayerHS.ShowHit(3, attspan); }
                        else { PlayerHS.ShowHit(33, attspan); }
                        break;
                    }
                case 3: //bloc
                    {
                        PlayerG = GUARD.RET;
                        Player.AnmPlay("isB");
                        break;
                    }
                default:
                    {
                        PlayerG = GUARD.NONE;
                        break;
                    }
            }

            ChargePlayer();
        }
    }
    


    private void CheckFoeAI()
    {
        // Reacts only on the player's turn, during the second half of the player's countdown
        // (PlayerAction counts down from PlayerTiming), and only while the foe has no countdown
        // running.
        if (PlayerAction > 0 && isPlayerTurn && PlayerAction < PlayerTiming / 2)
        {

            // With spare AP the foe passes the player's guard to FoeMachine(GUARD), but does
            // nothing against a player block; with its last AP it blocks.
            if (FoeBS.AP > 1 && (FoeAction <= 0))
            {
                if (PlayerG != GUARD.RET)
                {
                    FoeMachine(PlayerG);
                }
            }
            else if (FoeBS.AP == 1 && (FoeAction <= 0))
            {
                FoeMachine(3); // Block
            }
        }
    }

    IEnumerator foeHitcorout;
    IEnumerator playerHitcorout;

    /// <summary>
    /// A method yield until bare end of attack time starts
    /// </summary>
    IEnumerator foeHit()
    {
        // Counts FoeTiming down frame by frame; a player block cuts the countdown short so the hit
        // resolves at once.
        FoeAction = FoeTiming;

        if (!isPlayerTurn && FoeG != GUARD.RET && FoeG != GUARD.SPLL) { Foe.AnmPlay("isCharging");}

        while (FoeAction > 0)
        {
            FoeAction -= Time.deltaTime;

            if (PlayerG == GUARD.RET)
            {
                FoeAction = 0;
                PlayerAction = 0;
            }

            yield return null;
        }

        // HitResult runs as its own coroutine because it stops this one.
        StartCoroutine(HitResult());
        yield return null;
    }

    /// <summary>
    /// A remaining part of hit logic to solve in a certain battle case.
    /// </summary>
    IEnumerator HitResult()
    {
        // Guards are read before StopHitCoroutines, which nulls the countdown handles so the next
        // move can start a new one.
        int ufh = UnitFirstHits();
        StopHitCoroutines();

        // FOE costs the player HP, YOU costs the foe HP, 0 (a clash) flips the turn, and 2
        // (nothing landed) changes only the guards.
        if (ufh == FOE) { ReducePlayerHP(); }
        if (ufh == YOU) { ReduceFoeHP(); }
        else if (ufh == 0)
        {
            if (isPlayerTurn) { PlayerRageGrow++; }
            else { FoeRageGrow++; }

            // The gauge keeps its value and just starts moving the other way.
            SwapSide(!isPlayerTurn);
        }

        // Guards are cleared in every case so old guards cannot count in the next resolution.
        PlayerG = GUARD.NONE;
        FoeG = GUARD.NONE;

        yield return null;
    }

    private IEnumerator playerHit()
    {
        // Mirror of foeHit plus the foe AI check each frame; a foe block cuts the countdown short.
        PlayerAction = PlayerTiming;
        if (isPlayerTurn && PlayerG != GUARD.RET) { Player.AnmPlay("isCharging"); }

        while (PlayerAction > 0)
        {
            CheckFoeAI();
            PlayerAction -= Time.deltaTime;

            if (FoeG == GUARD.RET)
            {
                FoeAction = 0;
                PlayerAction = 0;
            }

            yield return null;
        }

        StartCoroutine(HitResult());
        yield return null;
    }

    private void StopHitCoroutines()
    {
        if (foeHitcorout != null)
        {
            StopCoroutine(foeHitcorout);
            foeHitcorout = null;
        }

        if (playerHitcorout != null)
        {
            StopCoroutine(playerHitcorout);
            playerHitcorout = null;
        }
    }




    /// <summary>
    /// Method to handle meeting actions in action time.
    /// </summary>
    /// <returns>Returns a value tha will be handled in a HitResult method. YOU - player, FOE - a foe and 0 for anybody</returns>
    int UnitFirstHits()
	{
		// Every resolution freezes Update for one attack window, shortened to 0.2 s when the
		// player blocks a foe move.
		isMicroPause = true;
		MicroPause = attspan;

        int R = 2;
        GUARD UM, UU;
        Unit A, B;

		// UM is the guard of whoever's turn it is, UU the defender's, and A is the defending unit.
		if(isPlayerTurn) { UM = PlayerG; UU = FoeG; A = Foe; B = Player;}
		else             { UM = FoeG;    UU = PlayerG; A = Player; B = Foe;}

		// A defender block leaves R at 2, so there is no damage and no swap.
		if( UU.Equals(GUARD.RET))
		{
            A.AnmPlay("isB");

            if (isPlayerTurn)
            {
                Battle_anims.SetTrigger("PlayerHit");
            }
            else
            {
                if(UM == GUARD.NONE)
                {
                    MicroPause = 0.2f;
                }
                else if(UM != GUARD.SPLL)
                {
                    MicroPause = 0.2f;
                    Battle_anims.SetTrigger("FoeHit");
                }
            }
		}

		// A strike lands only if the defender did not block and the attacker chose an attack or
		// spell. Different guards wound the defender, the same guard clashes: on the player's
		// turn, player up against foe mid gives R = YOU, both mid gives R = 0.
		if( !UU.Equals(GUARD.RET) && !UM.Equals(GUARD.NONE) && !UM.Equals(GUARD.RET))
		{
			if (!UM.Equals(UU))
			{
				UpfillText("Wound!");
                R = (isPlayerTurn) ? YOU : FOE;
                AudioManager.Instance.PlaySound(Wound);

				if (UM.Equals(GUARD.LOW))
				{
					A.AnmPlay("LowWound");
                    Battle_anims.SetTrigger((isPlayerTurn) ? "PlayerHit" : "FoeHit");
                }
				else if (UM.Equals(GUARD.MID))
				{
					A.AnmPlay("MidWound");
                    Battle_anims.SetTrigger((isPlayerTurn) ? "PlayerHit" : "FoeHit");
                }
				else if (UM.Equals(GUARD.RAISE))
				{
					A.AnmPlay("UpWound");
                    Battle_anims.SetTrigger((isPlayerTurn) ? "PlayerHit" : "FoeHit");
                }
				else if (UM.Equals(GUARD.SPLL))
				{
					A.AnmPlay("MidWound");
				}
			}
			else
			{
				Battle_anims.SetTrigger("Clash");
				UpfillText("Block!");
                AudioManager.Instance.PlaySound(Hit);

				// A clash counts as close when some move came within the last attspan; the
				// defender then gains a rage token and the heat rises by 0.4.
				if (lasthitdelta < attspan)
				{
					if (isPlayerTurn) { FoeBS.RageTokens++; }
					else { PlayerBS.RageTokens++; }

					QTEThres += 0.4f;
				}

				bool frage = false;
				bool prage = false;
				R = 0;

				if (FoeBS.RageTokens > 2) { frage = true; }
				if (PlayerBS.RageTokens > 2) { prage = true; }
				
				// Both sides above 2 tokens plus heat of 0.7, e.g. two close clashes in quick
				// succession (0.8), open the rage QTE; the micro-pause is dropped because the full
				// pause takes over.
				if (prage && frage && QTEThres >= 0.7f) 
				{
					isMicroPause = false;
					QTEThres = 0;
					UpfillText("Block&Clash");

					SetPause(MaxPauseDefault, true);
					// The meter starts at half of MaxPause, inside the Blocked band, and idle
					// draining pulls it down toward a loss.
					RageQTE = MaxPauseDefault * 0.5f;
				}
			}
		}
		
		PlayerHS.HitHide();
		FoeHS.HitHide();

		return R; // 0 if nobody wins
	}





    /// <summary>
    /// End of player's turn, limits values and charges things.
    /// </summary>
    private void EndPlayerTurn()
    {
        // Clamps an overshooting gauge so the foe's sweep starts at exactly MaxTime.
        if( TimeGauge >= MaxTime)
        {
            TimeGauge = MaxTime;
        }

        ClearLog();

        // Stats are clamped to 0..6 at every turn end.
        FoeBS.Limit();
        PlayerBS.Limit();

        SwapSide(false);
    }
    /// <summary>
	/// As it name says, ends foe turn.
	/// </summary>
	private void EndFoeTurn()
	{
        // From CR 3 up the foe draws fresh moves each round; lower CRs keep the moves drawn in
        // InitBattle.
        if(CR > 2)
        {
            RebuildDNA();
        }

        isPlayerTurn = true;
        ClearLog();

        // Old markers are destroyed and new ones are built from the current foe AP before the
        // player's turn starts at gauge 0.
        KillActions(AttackTimeMarks);
        GenFoeActions(AttackTimeMarks, FoeActionMark);

        TimeGauge = 0;

        FoeBS.Limit();
        PlayerBS.Limit();

        SwapSide(true);
	}



    /// <summary>
    /// If it's starting to gone with bad side ... things will happen.
    /// </summary>
    void CheckEffects()
    {
        // Low-AP effects start at 2 AP or less and clear above 2, for each side.
        if (PlayerBS.AP <= 2 && !WaistedPS.isPlaying)
        {
            WaistedPS.Play();
        }

        if (FoeBS.AP <= 2 && !WaistedPSFoe.isPlaying)
        {
            WaistedPSFoe.Play();
        }

        if(PHP > 2 && BleedPS.isPlaying) { BleedPS.Stop(); }

        if (PlayerBS.AP > 2 && WaistedPS.isPlaying) { WaistedPS.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); }
        if (FoeBS.AP > 2 && WaistedPSFoe.isPlaying) { WaistedPSFoe.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); }

        // Exactly 6 rage tokens cost that side one HP and empty its tokens; this runs every
        // unpaused frame, so it triggers as soon as a +1 reaches 6.
        if(FoeBS.RageTokens == 6) { FHP--; FoeBS.RageTokens = 0; CheckDeath(); }
        if(PlayerBS.RageTokens == 6) { PHP--; PlayerBS.RageTokens = 0; CheckDeath(); }
    }




	void Update()
	{
		float DELTATIME = Time.deltaTime;

		#region PAUSE

		// While paused the gauge, AP growth and markers stand still; only the QTE keys, bars and
		// pause timer run.
		if (isPaused)
		{
            if (Input.GetKeyDown(KeyCode.C)) { JoyButtons(5); }
            if(Input.GetKeyDown(KeyCode.X)) { UseRage(); }

            // The bar goes from red at an empty meter to green at a full one.
            float un = RageQTE / MaxPause;
            RageBar.color = new Color(1 - un, un, 0.1f);

			RageBar.fillAmount = RageQTE / MaxPause;
			PauseBar.fillAmount = Pause / MaxPause;
            RageCountText.text = "X" + PlayerBS.RageTokens;

			Pause -= DELTATIME;		// Reduce Timing
			// At half a unit per second, MaxPause 4 with the meter at 2 empties exactly when the
			// pause ends.
			RageQTE -= (DELTATIME / 2); // Stops QTE
            DELTATIME = 0;

			if (Pause < 0) 
			{
                // Both sides pay a token, and counts can go negative until the next Limit.
                FoeBS.RageTokens--;
                PlayerBS.RageTokens--;

				PauseBar.fillAmount = 0;	
				isPaused = false;
                
				// Outcomes by meter: at or below 0.2 the player is hit and loses the turn; from
				// 50% to under 90% of MaxPause the player keeps the turn; 90% and over also wounds
				// the foe. Between 0.2 and 50% only the pause ends.
				if(RageQTE <= 0.2f) 
				{ 
					ReducePlayerHP();
                    if(PHP <= 2 && !BleedPS.isPlaying) 
                    {
                        BleedPS.Play();
                    }
                    SwapSide(false);
					isPlayerTurn = false;
				}
                if (RageQTE >= MaxPause * 0.5f && RageQTE < MaxPause * 0.9f) 
                { 
                    isPlayerTurn = true; 
                    SwapSide(true); 
                    UpfillText("Blocked!");
                }
                if (RageQTE >= MaxPause * 0.9f) 
                { 
                    isPlayerTurn = true; 
                    SwapSide(true); 
                    UpfillText("Trampled!");
                    ReduceFoeHP();
                }
                // Unpausing sets MaxPause to 0, and the meter is reset for the next QTE.
                SetPause(0);
                RageQTE = MaxPauseDefault * 0.5f;
            }
		}
		#endregion

		else if (!isMicroPause)
		{
            CheckEffects();

            PlayerRageGrow += DELTATIME;
            FoeRageGrow += DELTATIME;
            lasthitdelta += DELTATIME;

            if(QTEThres > 0)
            {
                if(QTEThres > 1) { QTEThres = 1; }
                QTEThres -= DELTATIME * 0.1f;
            }
            
			// lasthitdelta grows only outside pauses; past attspan it jumps to MaxTime so it stays
			// far above the close-clash limit.
			if (lasthitdelta > attspan) //  If ^there was hit indeed, it detects top.
			{
				lasthitdelta = MaxTime;
			}

			APGrow += DELTATIME;
			if (isPlayerTurn)
			{		
				// Player's turn: the gauge rises and player AP grows by one every MaxTime/3 s.
				TimeGauge += DELTATIME;

				if (APGrow > (MaxTime / 3)) 
				{ 
					PlayerBS.AP++;
					APGrow = 0;
				}

				foreach (Triplet<GameObject, float> pmarker in AttackTimeMarks)
				{
					float dTime = TimeGauge - pmarker.Second;

					// A marker is shown and re-armed while the gauge is within attspan after its
					// offset, so only markers the gauge reaches become active.
					if (dTime < attspan && dTime >= 0)
					{
						pmarker.First.SetActive(true);
                        pmarker.isUsed = false;
					}
				}
			}
			else
			{
				// Foe's turn: the gauge falls and foe AP grows every MaxTime/(CR+1) s, e.g.
				// MaxTime 6 and CR 2 give one AP per 2 s.
				TimeGauge -= DELTATIME;

				if (APGrow > (MaxTime / (CR + 1))) 
				{ 
					FoeBS.AP++;
					APGrow = 0; 
				}

				foreach (Triplet<GameObject, float> pmarker in AttackTimeMarks)
				{
					if (pmarker.First.activeSelf)
					{
						float dTime = TimeGauge - pmarker.Second;

						// On the falling gauge a shown marker fires its move once while dTime is
						// in [0.7*attspan, attspan); with attspan 1 and offset 3 that is while the
						// gauge is in [3.7, 4).
						if (dTime < attspan && dTime >= (attspan * 0.7f))
                        {
                            if (pmarker.isUsed == false)
                            {
                                Debug.LogWarning("tg");
                                pmarker.isUsed = true;
                                FoeMachine(pmarker.t);
                            }
						}

						// Once the gauge falls below the offset, the marker hides.
						if(dTime < 0) { 
                            pmarker.First.SetActive(false); 
                        }
					}
				}
			}

            #region INPUT

            if (Input.GetKeyDown(KeyCode.LeftArrow)) { JoyButtons(3); }
			if (Input.GetKeyDown(KeyCode.RightArrow)) { JoyButtons(1); }
            if (Input.GetKeyDown(KeyCode.UpArrow)) { JoyButtons(0);  }
			if (Input.GetKeyDown(KeyCode.DownArrow)) { JoyButtons(2); }

            if (Input.GetKeyDown(KeyCode.Z)) { SetPause(MaxPause, true); }
			if (Input.GetKeyDown(KeyCode.Space)) { JoyButtons(99); }
            #endregion

		}
		else if (isMicroPause)
		{
			// Micro-pause: only its timer runs.
			MicroPause -= DELTATIME;
			DELTATIME = 0;
			if (MicroPause < 0) { isMicroPause = false; }
		}

		#region CAPS
		// Turn ends are checked every frame, even during pauses: below 0 the foe's turn ends,
		// above MaxTime the player's.
		if (TimeGauge < 0) { EndFoeTurn(); }
		if (TimeGauge > MaxTime) { EndPlayerTurn(); }
		#endregion
		
        // DEVIL INPUT
        if (Input.GetKeyDown(KeyCode.F5))
        {
			JoyButtons(6);
        }

        if (Input.GetKeyDown(KeyCode.F4))
        {
            // Shortcut that sets both sides to 4 HP and the player's AP and tokens to 4.
            PlayerBS.AP = 4;
            PlayerBS.RageTokens = 4;
            FHP = 4;
            PHP = 4;
        }

        // UPD UI
		Aprtbar.UptData(FoeBS.RageTokens, PlayerBS.RageTokens, FoeBS.AP, PlayerBS.AP);
		LastHitBar.fillAmount = QTEThres;
		PHPBar.SetHP(PHP);
		FHPBar.SetHP(FHP);
		TimeBar.fillAmount = TimeGauge / MaxTime;
	}
}
