/*
 * Slides a panel listing the current level's goals onto the screen, holds it there, then slides it
 * off and hides the form. Show rebuilds the goal frames from match3Manager.boardData.Goals and
 * sets the state to Show. Update, hooked to RootControl.OnUpdate, and OnMoveFinish, hooked to the
 * move effect, then advance the state through Showing, Wait and Hide. While the form is visible,
 * it also sets the location form's IsGoalsFormOpen flag, which Hide clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class LevelGoalsForm : GuiForm
{
    /// <summary>
    /// Show starts the entrance, and Showing waits for that move to end. Wait holds for
    /// WAITING_TIME, and Hide waits for the exit move before hiding the form. None is only the
    /// initial value.
    /// </summary>
    internal enum PanelState
    {
        None,
        Show,
        Showing,
        Wait,
        Hide
    }

    private const float WAITING_TIME = 2f;
    private const float ALPHA_TIME = 0.5f;
    /// <summary>
    /// Speed passed to MoveConstantSpeed for both entering and leaving.
    /// </summary>
    private const float MOVE_SPEED = 1500;
    
    private PanelState state;
    private GuiControl contentPanel;
    private GuiControl goalsContainerGui;
    private GuiControl fadeControlGui;
    private MoveControlEffect panelMoveEffect;
    private FadeSpriteEffect darkBackgroundEffect;
    private readonly Match3Manager match3Manager;
    private float showTime = WAITING_TIME;
    private readonly List<LevelGoalBigFrame> goalFrames = new List<LevelGoalBigFrame>();
    private readonly Vector3 showPanelPosition = new Vector3(0, 0, 0);
    /// <summary>
    /// Exit target to the right. Hide and InitControls park the panel at the negated value, -1536,
    /// so each show slides in from the left and leaves to the right.
    /// </summary>
    private readonly Vector3 hidePanelPosition = new Vector3(1536, 0, 0);

    public LevelGoalsForm(FormManager formManager, Match3Manager match3Manager) : base(formManager, null, null)
    {
        this.match3Manager = match3Manager;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }
    public override FormType Type
    {
        get { return FormType.LevelGoalsForm; }
    }
    public override string PrefabName
    {
        get { return "LevelGoalsForm"; }
    }
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();
    }
    public void InitControls()
    {
        goalsContainerGui = RootControl.Find("goalsContainer");
        if (goalsContainerGui != null)
        {
            var goalsContainer = goalsContainerGui.GetComponent<GridLayoutGroup>();
        }
    
        contentPanel = RootControl.Find("Panel");
        if (contentPanel != null)
        {
            panelMoveEffect = contentPanel.GetComponent<MoveControlEffect>();
            panelMoveEffect.OnMoveFinish += OnMoveFinish;
            // Starts the panel off-screen on the left so the first show slides in.
            contentPanel.transform.localPosition = hidePanelPosition * -1;
        }

        fadeControlGui = RootControl.Find("darkBg");
        if (fadeControlGui != null)
        {
            darkBackgroundEffect = fadeControlGui.GetComponent<FadeSpriteEffect>();
        }

        // Update runs each time RootControl raises OnUpdate and drives the timed part of the state
        // machine.
        RootControl.OnUpdate += Update;
    }

    /// <summary>
    /// Runs when the panel finishes a move. After entering, it sets a hold deadline two seconds
    /// ahead; after leaving, it asks the form manager to hide this form.
    /// </summary>
    private void OnMoveFinish(object sender, EventArgs e)
    {
        switch (this.state)
        {
            case PanelState.Showing:
                showTime = Time.time + WAITING_TIME;
                state = PanelState.Wait;
                break;
            case PanelState.Hide:
                formManager.HideForm(FormType.LevelGoalsForm);
                break;
        }
    }

    private void Update(object sender, EventArgs e)
    {
        switch (this.state)
        {
            // The entrance waits while the dark background control is missing, so the state stays
            // at Show.
            case PanelState.Show:
                if (fadeControlGui != null)
                {
                    darkBackgroundEffect.AlphaShow(true, ALPHA_TIME);
                    panelMoveEffect.MoveConstantSpeed(showPanelPosition, MOVE_SPEED);
                    state = PanelState.Showing;
                }
                break;
            case PanelState.Wait:
                // For example, a move ending at time 10 sets showTime to 12, so the exit starts on
                // the first frame after 12.
                if (Time.time > showTime)
                {
                    darkBackgroundEffect.AlphaShow(false, ALPHA_TIME);
                    panelMoveEffect.MoveConstantSpeed(hidePanelPosition, MOVE_SPEED);
                    this.state = PanelState.Hide;
                }
                break;
        }
    }
    private void AddGoalFrames()
    {
        // Goals is indexed by goal type and holds the required amount; zero means that type is not
        // part of this level.
        List<int> levelGoals = match3Manager.boardData.Goals;

        if (goalsContainerGui != null && formManager != null && match3Manager != null && match3Manager.boardData != null)
        {
            int count = 0;
            for (int goalType = 0; goalType < levelGoals.Count; goalType++)
            {
                // For example, Goals of [0, 5, 0, 3] yields two frames, for types 1 and 3, both
                // labelled goals_take. Pooled frames beyond the second are disabled.
                if (levelGoals[goalType] == 0) continue;

                string goal = this.GoalType(goalType);
                if (count < goalFrames.Count)
                {
                    goalFrames[count].SetData(goalType, levelGoals[goalType], goal);
                    goalFrames[count].Enable();
                }
                else
                {
                    LevelGoalBigFrame goalFrame = new LevelGoalBigFrame(formManager, match3Manager, this.localizationManager);
                    goalFrame.SetItemFrame(goalsContainerGui.Transform);

                    goalFrame.SetData(goalType, levelGoals[goalType], goal);
                    goalFrame.Enable();
                    goalFrames.Add(goalFrame);
                }

                count += 1;
            }

            for (int i = count; i < goalFrames.Count; i++)
            {
                goalFrames[i].Disable();
            }
        }
    }

    /// <summary>
    /// Maps a goal type index to a localization key: 0 is win, 1 to 9 share take and 10 is destroy.
    /// Any other index logs and returns an empty key.
    /// </summary>
    private string GoalType(int goalType)
    {
        switch (goalType)
        {
            case 0:
                string goalString = "goals_win";
                return goalString;
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 8:
            case 9:
                goalString = "goals_take";
                return goalString;
            case 10:
                goalString = "goals_destroy";
                return goalString;
        }

        Sos.Debug("Goals localization is empty");
        return string.Empty;
    }

    public override void Show()
    {
        // The cast assumes the form registered as FormType.Location is a LocationForm.
        LocationForm locationForm = (LocationForm)formManager.Get(FormType.Location);
        locationForm.IsGoalsFormOpen = true;
        // Frames are rebuilt before base.Show and the state is set afterwards, so the next Update
        // starts the entrance with the current goals.
        AddGoalFrames();

        base.Show();
        state = PanelState.Show;
    }

    public override void Hide()
    {
        LocationForm locationForm = (LocationForm)formManager.Get(FormType.Location);
        locationForm.IsGoalsFormOpen = false;

        if (contentPanel != null)
        {
            // Parks the panel back at the left start so a later Show slides in again.
            contentPanel.transform.localPosition = hidePanelPosition * -1;
        }

        base.Hide();
    }
    public override void Dispose()
    {
        if (panelMoveEffect != null)
        {
            panelMoveEffect.OnMoveFinish -= OnMoveFinish;
        }

        // Goal frames are disposed, not just disabled, and then the pool is cleared.
        for (int i = 0; i < goalFrames.Count; i++)
        {
            goalFrames[i].Dispose();
        }
        goalFrames.Clear();
        contentPanel = null;
        goalsContainerGui = null;
        fadeControlGui = null;
        panelMoveEffect = null;
        darkBackgroundEffect = null;
        base.Dispose();
    }
}
