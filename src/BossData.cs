/*
 * Mutable record for one boss: its type, current and starting health, a skipped-thinking-steps
 * counter, shield color, prize list and ability data. The type is fixed at construction and
 * determines both the bundle id and the health bar offset.
 */
using System.Collections.Generic;

class BossData
{
    private int type;
    private int health;
    private int startHealth;
    private int skipThinkingStepsCounter = 0;
    private int shieldColor;

    private List<int> prizes = new List<int>();
    private BossAbilityData abilities = new BossAbilityData();

    public BossData(int bossType, int bossHealth)
    {
        type = bossType;
        health = bossHealth;
        // Starting health begins equal to health and keeps that value when Health is later
        // changed.
        startHealth = bossHealth;
    }

    public int Type
    {
        get { return type; }
    }

    public int Health
    {
        get { return health; }
        set { health = value; }
    }

    public int StartHealth
    {
        get { return startHealth; }
        set { startHealth = value; }
    }

    public float GetHealthBarShiftY()
    {
        // Types 3, 4 and 5 get offsets of 100, 150 and 200; every other type gets 0.
        switch (type)
        {
            case 3: return 100;
            case 4: return 150;
            case 5: return 200;
        }
        return 0;
    }

    public string GetUniqId()
    {
        // For example, type 4 gives boss_4, which the boss behaviours pass to the path builder.
        return string.Format("boss_{0}", type);
    }

    public int SkipThinkingStepsCounter
    {
        get { return skipThinkingStepsCounter; }
        set { skipThinkingStepsCounter = value; }
    }

    public BossAbilityData Abilities
    {
        get { return abilities; }
        set { abilities = value;}
    }

    public int ShieldColor
    {
        get { return shieldColor; }
        set { shieldColor = value; }
    }

    public List<int> Prizes
    {
        get { return prizes; }
        set { prizes = value; }
    }
}
