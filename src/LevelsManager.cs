/*
 * Tracks the player's level and experience, driven by BlockLineManager events. Each destroyed
 * block adds one experience point, and each cleared line spawns the next line. Once experience
 * reaches BlocksPerLine, the level-up button becomes interactable. LevelUp resets experience,
 * compounds the profit and coins-per-fragment factors, and passes the new level to
 * BlockLineManager. Progress loads in Start and is saved to PlayerPrefs on focus loss, pause and
 * quit. Every so many total lines, a rate-us popup may appear.
 */
using GameAnalyticsSDK;
using GunBreaker.Gameplay.Blocks;
using GunBreaker.Managers;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LevelsManager : Singleton<LevelsManager>
{
    /// <summary>
    /// Clears every PlayerPrefs key in Awake, before any Start reads saved values.
    /// </summary>
    public bool ResetAllProgress;

    public float StartProfitPointsFactor;
    public int StartCoinsPerFragment;
    /// <summary>
    /// Growth per level, applied as factor *= (1 + increase). Example: start 1, increase 0.1, level
    /// 2 gives 1.1 and then 1.21.
    /// </summary>
    public float ProfitPointsIncrease, CoinsPerFragmentIncrease;
    public Color FinalBlockColor;
    public float LineSpawnDelay;
    public ParticleSystem ExplosionParticleSystem;
    public BlockLineManager BlockLineManager;

    public Text CurrentLevelText;
    public Text CurrentLevelTarget;
    public string CurrentLevelTargetTemplate;

    public ButtonPointerDown LevelUpButton;

    public RectTransform LinesProgressFill;
    public float LinesProgressFillDuration;
    public AnimationCurve LinesProgressFillEase;

    public int CurrentLevel { get; private set; }

    /// <summary>
    /// Lines cleared in the current level, reset by LevelUp. totalLinesDestroyed is never reset and
    /// drives the review prompt.
    /// </summary>
    internal int LinesDestroyed;
    int totalLinesDestroyed;
    /// <summary>
    /// Stored inverted: a saved 0 (also the default when the key is missing) means the prompt may
    /// still be shown.
    /// </summary>
    bool askForReview;

    public double CurrentProfitPointsFactor { get; private set; }

    public double CurrentCoinsPerFragment { get; private set; }

    [HideInInspector]
    public float CurrentExperieance;

    /// <summary>
    /// Used to store diferent colors per level
    /// </summary>
    [System.Serializable]
    public class LevelInfo
    {
        public Color BlocksColor;
    }   

    private void Awake()
    {
        base.Awake();
        if (ResetAllProgress)
        {
            PlayerPrefs.DeleteAll();
        }
    }

    private void Start()
    {
        GameAnalytics.Initialize();

        // A missing, zero or negative saved value starts experience at 0.
        if (PlayerPrefs.HasKey("CurrentExperieance") && PlayerPrefs.GetFloat("CurrentExperieance") > 0)
        {
            CurrentExperieance = PlayerPrefs.GetFloat("CurrentExperieance");
        }
        else
        {
            CurrentExperieance = 0;
        }

        askForReview = PlayerPrefs.GetInt("AskForReview") == 0;
        //Gets saved progress, if exist
        CurrentLevel = PlayerPrefs.GetInt("CurrentLevel");
        LinesDestroyed = PlayerPrefs.GetInt("LinesDestroyed");
        totalLinesDestroyed = PlayerPrefs.GetInt("TotalLinesDestroyed");

        // The factors are not saved, so they restart from the start values and are rebuilt by the
        // loop below.
        CurrentProfitPointsFactor = StartProfitPointsFactor;
        CurrentCoinsPerFragment = StartCoinsPerFragment;

        BlockLineManager.OnLineCreation += BlockLineManager_OnLineCreation;
        BlockLineManager.OnBlockDestroy += BlockLineManager_OnBlockDestroy;
        BlockLineManager.OnAllBlocksDestroy += BlockLineManager_OnAllBlocksDestroy;

        BlockLineManager.CurrentLevel = CurrentLevel;

        // Replays LevelUp's compounding once per completed level. Example: level 3 with increase
        // 0.1 gives a factor of start × 1.331.
        for (int i = 0; i < CurrentLevel; i++)
        {
            CurrentProfitPointsFactor += (CurrentProfitPointsFactor * ProfitPointsIncrease);
            CurrentCoinsPerFragment += (CurrentCoinsPerFragment * CoinsPerFragmentIncrease);
        }
        //Interface text

        UpdateUI();
    }

    private void Update()
    {
        // The Space key levels up directly, without the experience check that gates the button.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            LevelUp();
        }
    }

    /// <summary>
    /// On new block line created
    /// </summary>
    private void BlockLineManager_OnLineCreation(BlockLineManager sender, Block block)
    {
        UpdateUI();
        // Each new line restarts continuous firing, as LevelUp does.
        Unify.Singleton<PlayerActionManager>.Instance.StartContinuosFiring();
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "game");
    }

    private void BlockLineManager_OnAllBlocksDestroy(BlockLineManager sender, Block block)
    {
        SpawnNextLine();
    }

    private void BlockLineManager_OnBlockDestroy(BlockLineManager sender, Block block)
    {      
        CurrentExperieance++;       

        UpdateUI();
    }

    public void UpdateUI()
    {
        CurrentLevelText.text = (CurrentLevel + 1).ToString();
        // While experience is below BlocksPerLine, the target shows the number of alive blocks;
        // otherwise it shows 0.
        CurrentLevelTarget.text = String.Format(CurrentLevelTargetTemplate, (BlockLineManager.BlocksPerLine > CurrentExperieance ? BlockLineManager.CurrentAliveBlocks.Count : 0));

        // The fill fraction is capped at 1. Example: BlocksPerLine 10 and experience 13 give
        // min(10, 13) / 10 = 1. The button state is updated only when the tween completes.
        LinesProgressFill.DOScaleX(Mathf.Min(RequiredExperience(),(int)CurrentExperieance) / RequiredExperience(), LinesProgressFillDuration).SetEase(LinesProgressFillEase).OnComplete(SetLevelUpButtonInterectableIsPossible);
    }

    void SetLevelUpButtonInterectableIsPossible()
    {
        LevelUpButton.interactable = CurrentExperieance >= RequiredExperience();
    }

    /// <summary>
    /// Increase currentLevel and change block color
    /// </summary>
    public void LevelUp()
    {
        // Any exception is logged and swallowed, and the fields changed before the throw keep
        // their new values.
        try
        {
            CurrentExperieance = 0;

            CurrentLevel++;

            CurrentProfitPointsFactor += (CurrentProfitPointsFactor * ProfitPointsIncrease);
            CurrentCoinsPerFragment += (CurrentCoinsPerFragment * CoinsPerFragmentIncrease);

            //Update level completed
            LinesDestroyed = 0;

            BlockLineManager.CurrentLevel = CurrentLevel;

            UpdateUI();
            Unify.Singleton<PlayerActionManager>.Instance.StartContinuosFiring();
            SetLevelCompleteEvent(CurrentLevel);
        }
        catch (Exception e)
        {
            Debug.LogError("LevelsManager => Unable to process Level Up. Cause: " + e.Message + "\n" + e.StackTrace);
            return;
        }
    }

    public void SpawnNextLine(bool increment = true, float delay = -1)
    {
        // With increment false, a line respawns without counting toward progress or the review
        // prompt.
        if (increment)
        {
            LinesDestroyed++;
            totalLinesDestroyed++;
            if (AskForReview()){

                MNRateUsPopup rateUsPopup =  new MNRateUsPopup(AdManager.I.RatePopUpTitle, AdManager.I.RatePopUpMessage,
                AdManager.I.RatePopUpRateButton, AdManager.I.RatePopUpDeclineButton, AdManager.I.RatePopUpRemindButton);

                rateUsPopup.SetAndroidAppUrl(AdManager.I.AndroidAppUrl);
                // Declining, rating or dismissing stops future prompts. Remind leaves askForReview
                // set, so the prompt returns at the next qualifying total.
                rateUsPopup.AddDeclineListener(delegate () {
                    askForReview = false;
                });

                rateUsPopup.AddRemindListener(() => { });
                rateUsPopup.AddRateUsListener(() => {
                    askForReview = false;
                });
                rateUsPopup.AddDismissListener(()=> {
                    askForReview = false;
                });

                rateUsPopup.Show();
           }
        }

        // A delay of -1 means the inspector's LineSpawnDelay is used.
        BlockLineManager.CreateBlockLine(delay != -1 ? delay : LineSpawnDelay);
    }

    public bool AskForReview()
    {
        // True on each multiple of the threshold while prompting is allowed. Example: with a
        // threshold of 5, this happens at 5, 10 and 15 total lines.
        return totalLinesDestroyed % AdManager.I.EnoughForTriggerReviewRequest == 0 && askForReview;
    }

    private void OnApplicationFocus(bool focus)
    {
        // Saving also runs on focus loss and on pause, not only on quit.
        if (!focus)
            OnApplicationQuit();
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
            OnApplicationQuit();
    }

    private void OnApplicationQuit()
    {
        PlayerPrefs.SetFloat("CurrentExperieance", CurrentExperieance);
        PlayerPrefs.SetInt("CurrentLevel", CurrentLevel);
        PlayerPrefs.SetInt("LinesDestroyed", LinesDestroyed);
        PlayerPrefs.SetInt("TotalLinesDestroyed", totalLinesDestroyed);
        PlayerPrefs.SetInt("AskForReview", askForReview ? 0: 1);
    }

    public float RequiredExperience()
    {
        // One full line's worth of destroyed blocks is required per level.
        return BlockLineManager.BlocksPerLine;
    }

    void SetLevelCompleteEvent(int currentLevel)
    {
        // Only the listed levels (2 through 15, and 20) are reported, using the level number after
        // the increment.
        if (currentLevel == 2 || currentLevel == 3 || currentLevel == 4 || currentLevel == 5 || currentLevel == 6 || currentLevel == 7 || currentLevel == 8 || currentLevel == 9 ||
            currentLevel == 10 || currentLevel == 11 || currentLevel == 12 || currentLevel == 13 || currentLevel == 14 || currentLevel == 15 || currentLevel == 20 )
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "level"+currentLevel);
        }
    }
}// class end
