/// <summary>
/// Declares shared enumerations for actions, conditions, game state, guards, languages, quest
/// status and wound kinds. Langs order matters: UnitManager.ChangeLang casts it to an int (ENG 0,
/// RUS 1, HIS 2) to choose the item catalog.
/// </summary>
public enum ActionType
{
    GIVE,
    OPTN,
    GRUP,
    GOTO,
    ULOK,
    ATTK,
    EMO,
    END,
    MEM,
    MAP,
    QST,
    SHP,
    CSR,
    WND,
    ANM,
    NONE
}

public enum CaseSub
{
    AND,
    OR,
    NOTAND,
    NOTOR
}

public enum CaseType
{
    CHECK,
    MEM,
    BPRM,
    LOK,
    QST,
    QST_OK,
    QST_NOK,
    NONE
}

enum GAME_STATE
{
    MAP,
    DIALOG,
    FIGHT,
    TRADE
}

enum GUARD
{
    NONE,
    RAISE,
    MID,
    LOW,
    RET,
    SPLL
}

public enum Langs
{
    ENG,
    RUS,
    HIS
}

public enum QuestStatus
{
    SLEEP,
    ACTIVE,
    FINISHED,
    FAILED
}

enum WoundType
{
    CUT,
    PIERCE,
    BROKE,
    BLUNT
}
