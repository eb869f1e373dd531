/*
 * Shows a boss health bar with two fill layers, one for committed health and one previewing health
 * after a pending hit. SetInitalHealthData must run first because it stores startHealth, the
 * divisor for both fills. SetNewHealth then commits a value, and ShowAvailableDamage moves the
 * preview layer and the text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


class BossHealthBarFrame : GuiFrame
{
    Image preHealthImage;
    Image healthImage;
    TMPro.TextMeshProUGUI txtValue;
    GuiControl healthBarBg;
    ScaleControlEffect scaleEffect;
    int startHealth = -1;
    int currentHealth = -1;
    int currentPreHealth = -1;

    public BossHealthBarFrame(FormManager formManager) : base(formManager) { }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "BossHealthBarFrame";
        }
    }

    protected override void InitFormControls()
    {
        healthBarBg = RootControl.Find("HealthBarBg");

        var guiControl = RootControl.Find("HealthBar");
        if (guiControl != null)
            preHealthImage = guiControl.GetComponent<Image>();

        guiControl = RootControl.Find("HealthBarDark");
        if (guiControl != null)
            healthImage = guiControl.GetComponent<Image>();

        guiControl = RootControl.Find("HealthText");
        if (guiControl != null)
        {
            txtValue = guiControl.GetComponent<TMPro.TextMeshProUGUI>();
            txtValue.text = string.Empty;
            scaleEffect = guiControl.GetComponent<ScaleControlEffect>();
        }
    }

    public void SetInitalHealthData(int startHealth, int curHealth, float shiftY)
    {
        // startHealth is stored before any fill is computed, because both update methods divide by
        // it.
        this.startHealth = startHealth;
        RootControl.transform.localPosition = new Vector3(0, shiftY, 0);
        currentHealth = curHealth;
        currentPreHealth = curHealth;
        SetNewHealth(currentHealth);
        // SetNewHealth redraws only the health layer, so the preview layer is redrawn here to
        // match it.
        updatePreHealthBar();
    }

    public void ShowDamage(int damage)
    {
        // Shows damage over current health, e.g. damage 25 with 60 health left gives "25 / 60";
        // zero damage clears the text.
        if (damage != 0)
            txtValue.text = "" + damage.ToString() + " / " + currentHealth.ToString();
        else
            txtValue.text = "";
    }

    public void ShowAvailableDamage(int damage, bool playAnim = false)
    {
        // When asked, the text pulses to 1.2 by 1.4 over 0.2 and back to normal size over 0.1;
        // this needs a ScaleControlEffect on the text.
        if (playAnim && scaleEffect != null)
        {
            List<Vector3> scales = new List<Vector3>() { new Vector3(1.2f, 1.4f, 1f), new Vector3(1f, 1f, 1f)};
            List<float> durations = new List<float>() { 0.2f, 0.1f };
            scaleEffect.Scale(scales, durations);
        }

        if (damage > 0)
        {
            ShowDamage(damage);
            // Preview health is clamped at zero: 60 health with 80 damage gives 0, which hides the
            // preview image.
            currentPreHealth = currentHealth - damage;
            if (currentPreHealth < 0)
                currentPreHealth = 0;
        }
        else
        {
            txtValue.text = "";
            currentPreHealth = currentHealth;
        }
        updatePreHealthBar();
    }

    private void updatePreHealthBar()
    {
        // E.g. 35 of 100 gives 0.35; the image is only touched when the fill changes, and it is
        // disabled at 0.
        var fillAmount = ((float)currentPreHealth / ((float)startHealth));
        if (preHealthImage.fillAmount != fillAmount)
        {
            preHealthImage.fillAmount = fillAmount;
            preHealthImage.enabled = fillAmount > 0;
        }
    }
    private void updateHealthBar()
    {
        var fillAmount = ((float)currentHealth / ((float)startHealth));
        if (healthImage.fillAmount != fillAmount)
        {
            healthImage.fillAmount = fillAmount;
            healthImage.enabled = fillAmount > 0;
        }
    }

    public void SetNewHealth(int healthVal)
    {
        // Clears the text and resets the preview value, but only the health layer's fill is
        // redrawn here.
        txtValue.text = string.Empty;
        currentHealth = healthVal;
        currentPreHealth = healthVal;
        updateHealthBar();
    }

    public void SetScreenPosition(Vector3 pos)
    {
        RootControl.transform.localPosition = pos;
    }

    public override void Dispose()
    {
        healthImage = null;
        txtValue = null;

        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }
        base.Dispose();
    }
}
