/*
 * Drives the title screen. On start it makes sure three save-slot folders exist, shows each slot's
 * last save time or hides that slot, and shows the continue button only if some slot holds both
 * save files. Button clicks reach SelectStart with a number code that slides the Slots panel,
 * switches language through UpdateSystemButtons, or picks a slot and loads a scene. The isNewGame
 * flag is set by the new or continue choice and decides whether a later slot click starts a fresh
 * intro or restores saved data.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.IO;

public class StartClick : MonoBehaviour
{
    public Transform Slots;
    public Button cont;

    bool isSavesExists;
    bool isNewGame;
    int SlotNum;
    Langs LangMenu;

    public Text NEW;
    public Text OLD;
    public Text S1;
    public Text S2;
    public Text S3;

    void Start()
    {
        Screen.SetResolution(400, 666, false);
        // A fixed seed makes Unity's random sequence repeat identically on every launch.
        Random.InitState(42);
        isNewGame = false;
        LangMenu = Langs.ENG;

        isSavesExists = false;
        Debug.Log("Checking saves dir "+Application.persistentDataPath + "/saves/");
        // If any slot folder is missing, all three are created (creating an existing folder does
        // nothing) and the file checks are skipped, so the continue button stays hidden.
        if (!Directory.Exists(Application.persistentDataPath + "/saves/1/") || !Directory.Exists(Application.persistentDataPath + "/saves/2/") || !Directory.Exists(Application.persistentDataPath + "/saves/3/"))
        {
            Debug.Log("no saves, creating dir");
            Directory.CreateDirectory(Application.persistentDataPath + "/saves/1/");
            Directory.CreateDirectory(Application.persistentDataPath + "/saves/2/");
            Directory.CreateDirectory(Application.persistentDataPath + "/saves/3/");
        }
        else
        {
            // A slot counts as saved only when both save_data.json and save_units.json exist; its
            // label shows save_data's last write time as date and time on two lines.
            if (File.Exists(Application.persistentDataPath + "/saves/1/save_data.json") && File.Exists(Application.persistentDataPath + "/saves/1/save_units.json"))
            {
                System.DateTime T = File.GetLastWriteTime(Application.persistentDataPath + "/saves/1/save_data.json");
                S1.text = T.ToShortDateString()+"\n"+T.ToShortTimeString();
                isSavesExists = true;
            }
            else
            {
                // Hiding the parent hides the whole slot button, so the continue path offers only
                // saved slots.
                S1.transform.parent.gameObject.SetActive(false);
            }
            if (File.Exists(Application.persistentDataPath + "/saves/2/save_data.json") && File.Exists(Application.persistentDataPath + "/saves/2/save_units.json"))
            {
                System.DateTime T = File.GetLastWriteTime(Application.persistentDataPath + "/saves/2/save_data.json");
                S2.text = T.ToShortDateString()+"\n"+T.ToShortTimeString();
                isSavesExists = true;
            }
            else
            {
                S2.transform.parent.gameObject.SetActive(false);
            }
            if (File.Exists(Application.persistentDataPath + "/saves/3/save_data.json") && File.Exists(Application.persistentDataPath + "/saves/3/save_units.json"))
            {
                System.DateTime T = File.GetLastWriteTime(Application.persistentDataPath + "/saves/3/save_data.json");
                S3.text = T.ToShortDateString()+"\n"+T.ToShortTimeString();
                isSavesExists = true;
            }
            else
            {
                S3.transform.parent.gameObject.SetActive(false);
            }
        }
        // Stays hidden unless at least one of the three slots passed the check above.
        cont.gameObject.SetActive(isSavesExists);
    }

    public void UpdateSystemButtons()
    {
        // Only entries 2 and 3 of each array are read, for the new-game and continue titles.
        string[]
        Engs = {"EN","RU",
                "START A NEW WONDERFUL ADVENTURE",
                "CONTINUE OLD SCARY STORY"},

        Russ = {"EN","RU",
                "НОВОЕ ПРЕКРАСНОЕ ПУТЕШЕСТВИЕ",
                "СТАРАЯ СКАЗКА ИЗ ПРОШЛОГО"},

        Hiss = {"EN","RU",
                "EL START A NEW WONDERFUL ADVENTURE",
                "LA CONTINUE OLD SCARY STORY"};
        switch (LangMenu)
        {
            case Langs.ENG:
                NEW.text = Engs[2];
                OLD.text = Engs[3];
                break;
            case Langs.RUS:
                NEW.text = Russ[2];
                OLD.text = Russ[3];
                break;
            case Langs.HIS:
                NEW.text = Hiss[2];
                OLD.text = Hiss[3];
                break;
        }
        // The language change also reaches UnitManager, whose ChangeLang reloads the item catalog
        // and re-runs Init on every unit, resetting their inventories.
        UnitManager UM = GameObject.FindObjectOfType<UnitManager>();
        if (UM != null)
        {
            UM.ChangeLang(LangMenu);
        }
    }

    /// <summary>
    /// Button codes: 1 new game, 2 continue, 6 and 10 slide the panel back, 7 to 9 set the
    /// language, 3 to 5 pick slots 1 to 3, and 666 loads intro_tutor on slot 3.
    /// </summary>
    public void SelectStart(int N)
    {
        AudioManager.Instance.UseItemSound();

        DataSaver DS = GameObject.FindObjectOfType<DataSaver>();
        UnitManager US = GameObject.FindObjectOfType<UnitManager>();
        if (N == 1)
        {
            isNewGame = true;
            // New game re-enables every slot, including those Start hid, so any slot can be
            // chosen.
            S1.transform.parent.gameObject.SetActive(true);
            S2.transform.parent.gameObject.SetActive(true);
            S3.transform.parent.gameObject.SetActive(true);
            // Slides the slot panel to local x -400 over 0.4 seconds with DOTween.
            Slots.DOLocalMoveX(-400, 0.4f);
            AudioManager.Instance.RollSound();
        }
        if (N == 2)
        {
            isNewGame = false;
            Slots.DOLocalMoveX(-400, 0.4f);
            AudioManager.Instance.RollSound();
        }
        if (N == 7)
        {
            LangMenu = DS.Lang = Langs.ENG;
            UpdateSystemButtons();
        }
        if (N == 8)
        {
            LangMenu = DS.Lang = Langs.RUS;
            UpdateSystemButtons();
        }
        if (N == 9)
        {
            LangMenu = DS.Lang = Langs.HIS;
            UpdateSystemButtons();
        }

        if (N == 10)
        {
            Slots.DOLocalMoveX(0, 0.4f);
            AudioManager.Instance.RollSound();
        }
        if (N == 6)
        {
            Slots.DOLocalMoveX(0, 0.4f);
            AudioManager.Instance.RollSound();
        }
        if (N == 666)
        {
            DS.SaveSlot = 3;
            US.SaveSlot = 3;
            DS.LoadQuestsFromjson();
            SceneManager.LoadScene("intro_tutor");
        }
        // Codes 3, 4 and 5 map to slot N - 2, so 4 selects slot 2; SaveSlot is set on both savers
        // before any load because UnitManager builds its file path from it.
        if (N > 2 && N < 6)
        {
            DS.SaveSlot = N - 2;
            US.SaveSlot = N - 2;
            DS.LoadQuestsFromjson();
            if (isNewGame)
            {
                SceneManager.LoadScene("intro_demo");
            }
            else
            {
                if (DS != null)
                {
                    DS.LoadFromJson("save_data");
                }

                if (US != null)
                {
                    US.LoadFromJson("save_units");
                }
                // The scene name comes from the data just loaded by DataSaver.
                SceneManager.LoadScene(DS.Map);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
