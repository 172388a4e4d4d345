/*
 * Start reads the game folder, begins the session on it, builds the camera, level loader and game
 * UI and records them in UWScene, then adds UW2's screens and starts the audio.
 */
using UnityEngine;
using UWDataImport;

/// <summary>The start: loads the game folder and joins the scene's parts.</summary>
public sealed class UWGameStart : MonoBehaviour
{
    /// <summary>The game folder the data is read from.</summary>
    public string DataFolder;

    public void Start()
    {
        DataImport lOData = new DataImport(DataFolder);
        UWGameSession.Begin(lOData);
        GameObject lOCharacter = new GameObject("Character") { tag = "MainCamera" };
        lOCharacter.AddComponent<Camera>();
        UWScene.LevelLoader = new GameObject("UWLevelLoader").AddComponent<UWLevelLoader>();
        UWScene.LevelLoader.HasWorld = lOData.Levels.Count > 0;
        UWScene.GameUi = new GameObject("UWGameUI").AddComponent<UWGameUI>();
        UWScene.GameUi.mCharacter = lOCharacter;
        UWScene.GameUi.mOUWData = lOData;

        if (lOData.Game == UWGame.UW2)
        {
            // This goes after UWScene.GameUi is set, because AddComponent runs Awake at once and
            // UWGameScreenUw2's Awake passes UWScene.GameUi to the map pictures.
            gameObject.AddComponent<UWGameScreenUw2>();
            gameObject.AddComponent<UWWorldViewUw2>();
        }

        UWAudioService.Init(lOData);
    }
}
