using UnityEngine;
using UWDataImport;

/// <summary>The scene's parts, by which the scripts find each other.</summary>
public static class UWScene
{
    public static UWLevelLoader LevelLoader;
    public static UWGameUI GameUi;
    public static UWIntroPlayer IntroPlayer;
}

/// <summary>Holds the level the player is on and maps world positions to its tiles.</summary>
public sealed class UWLevelLoader : MonoBehaviour
{
    private const float UnitsPerTile = 8f;
    public bool HasWorld;
    public int CurrentLevelIndex;

    /// <summary>The tile under a world position: x east, z north.</summary>
    public UWTilePos WorldPositionToTile(Vector3 pOPosition)
    {
        return new UWTilePos { X = Mathf.FloorToInt(pOPosition.x / UnitsPerTile), Y = Mathf.FloorToInt(pOPosition.z / UnitsPerTile) };
    }
}

/// <summary>A tile of the level grid, Y north.</summary>
public struct UWTilePos
{
    public int X;
    public int Y;
}

/// <summary>The game's screen: the data, the character and the panels whose state the scripts read.</summary>
public sealed class UWGameUI : MonoBehaviour
{
    public GameObject mCharacter;
    public DataImport mOUWData;
    public readonly MapPanel Map = new MapPanel();
    public readonly OptionsPanel Options = new OptionsPanel();
    private readonly Interaction mOInteraction = new Interaction();

    public Interaction fFindInteraction() => mOInteraction;

    public sealed class MapPanel
    {
        public bool IsMapVisible;
        public bool IsWritingNote;
    }

    public sealed class OptionsPanel
    {
        /// <summary>Above 0 while a save slot's name is typed.</summary>
        public int miSaveSlotTyping;
    }
}

/// <summary>The interaction's dialogue state.</summary>
public sealed class Interaction
{
    public bool PagingTakesKeys;
    public bool PictureTakesKeys;
    public bool IsPromptActive;
    public bool IsChanting;
}

/// <summary>The cutscene player's state.</summary>
public sealed class UWIntroPlayer : MonoBehaviour
{
    public bool HoldsKeys;
    public bool IsPlaying;
}
