/*
 * Shows one short lobby message at a time: a win banner, a combo or a compliment. It hides every
 * variant, shows the one matching the type and sub-type, writes the text and passes the type
 * number to the panel Animator. InitFormControls must run before SetMessage, because it looks up
 * the child controls and text helpers that SetMessage uses. With a positive removal time, a
 * per-frame handler disables the frame once that many seconds have passed since the last
 * SetMessage.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

class MessageFrame : GuiFrame
{
	#region Overrides of GuiFrame

	private Animator animator;

	/// <summary>
	/// SetMessage sends these integer values as the State parameter of the panel Animator.
	/// </summary>
	public enum MessageFrameType
	{
		// ReSharper disable once MissingIndent
		None = 0,
		Win = 1,
		Compliment = 2,
		Combo = 3
	}

	public MessageFrame(FormManager formManager,ILogger logger, float removeAfterTime) : base(formManager)
	{
		this.logger = logger;
		this.removeAfterTime = removeAfterTime;
	}

	/// <summary>
	/// A removal time of -1 turns automatic hiding off, because onUpdate only acts on positive
	/// values.
	/// </summary>
	public MessageFrame(FormManager formManager,ILogger logger) : this(formManager, logger, -1f)
	{
	}

	public override GuiSceneType Scene {
		get { return GuiSceneType.Lobby; }
	}

	public override string PrefabName {
		get { return "MessageFrame"; }
	}

	private ILogger logger;
	private float removeAfterTime = -1f;
	/// <summary>
	/// Holds the Time.time of the latest SetMessage; onUpdate measures the display time from it.
	/// </summary>
	private float showTime = -1f;
	private List<GuiControl> combos;
	private GuiControl win;
    private List<GuiControl> compliments;
    private TextControlHelper winText;
    private List<TextControlHelper> complimentTexts;
    private List<TextControlHelper> comboTexts;

    private Vector3 origPosition;

	protected override void InitFormControls()
	{
        RootControl.OnUpdate += onUpdate;
		var panel = RootControl.Find("Panel");
		animator = panel.GetComponent<Animator>();
		win = RootControl.Find("Win");
        winText = new TextControlHelper(win);
        combos = new List<GuiControl> {RootControl.Find("Combo1"), RootControl.Find("Combo2"),RootControl.Find("Combo3")};
        comboTexts = new List<TextControlHelper>();
        combos.ForEach(x => comboTexts.Add(new TextControlHelper(x)));
        compliments = new List<GuiControl> {RootControl.Find("Сompliment1"), RootControl.Find("Сompliment2"),RootControl.Find("Сompliment3"),RootControl.Find("Сompliment4")};
        complimentTexts=new List<TextControlHelper>();
        compliments.ForEach(x => complimentTexts.Add(new TextControlHelper(x)));

        origPosition = RootControl.transform.localPosition;
    }

    private void onUpdate(object sender, EventArgs e)
	{
		// With removeAfterTime 3 and a message shown at 10 s, Disable runs on the first update
		// after 13 s.
		if (removeAfterTime > 0 && Time.time - showTime > removeAfterTime)
		{
			Disable();
		}
	}

	public void SetMessage(string text, MessageFrameType type, int msgSubType)
	{
		logger.Send("animator.SetInteger - state" + (int) type);
		// Every variant is hidden first, so only the one picked below is visible, even after
		// another type was shown; type None leaves all of them hidden.
		win.gameObject.SetActive(false);
        combos.ForEach(x=>x.gameObject.SetActive(false));
		compliments.ForEach(x=>x.gameObject.SetActive(false));

		switch (type)
		{
			case MessageFrameType.Win:
				win.gameObject.SetActive(true);
				winText.SetText(text);
				break;
			case MessageFrameType.Combo:
				// Picks the first combo control whose name contains the sub-type digits, so 2
				// finds Combo2; a sub-type that matches no name leaves every combo hidden, but the
				// text is still written to all of them.
				var comboArticle = 
				combos.Find(x => x.gameObject.name.IndexOf(msgSubType.ToString()) > -1);
                // ReSharper disable once InvertIf
                if (comboArticle != null)
                    comboArticle.gameObject.SetActive(true);
                comboTexts.ForEach(x=>x.SetText(text));
				break;
			case MessageFrameType.Compliment:
                                var complimentArticle = compliments.Find(x=>x.gameObject.name.IndexOf(msgSubType.ToString())>-1);
                                if (complimentArticle != null)
                                    complimentArticle.gameObject.SetActive(true);
                                complimentTexts.ForEach(x=>x.SetText(text));
				break;
		}

		// Set after the children are toggled, so the animation starts with the chosen variant
		// visible; showTime then restarts the removal countdown.
		animator.SetInteger("State", (int)type);
		showTime = Time.time;
	}

	public Vector3 GetScreenPosition()
	{
		return Utils.GetScreenPosition(this.RootControl.Transform, Utils3D.FindUiCamera().transform);
	}

	public void SetScreenPosition(Vector3 pos)
	{
		RootControl.transform.localPosition = pos;
		this.origPosition = pos;
	}

	public override void Dispose()
	{
		Root.SetActive(false);
		Root.transform.SetParent(null);
		RootControl.OnUpdate -= onUpdate;

		base.Dispose();
	}

    /// <summary>
    /// Keeps the TextMeshPro label of a child named Text, so a message control's text can be set
    /// without finding it again.
    /// </summary>
    private class TextControlHelper
    {
        public TextControlHelper(GuiControl parent)
        {
            text = parent.Find("Text").GetComponent<TMPro.TextMeshProUGUI>();
        }

        private TMPro.TextMeshProUGUI text;

        public void SetText(string str)
        {
            text.text = str;
        }
    }
	#endregion
}
