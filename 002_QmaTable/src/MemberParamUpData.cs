/// <summary>
/// メンバーのパラメータ上昇値
/// </summary>
public class MemberParamUpData
{
    public int atk_fix;
    public int atk_per;
    public int dmg_fix;
    public int dmg_per;
    public int critical_prob;
    public int sp_gauge_fix;
    public int heal_fix;
    public int heal_per;
    public int damage_block_per;
    public int damage_reflect_per;
    public float ealry_answer_bonus;
    public bool def_ignore;
    public bool more_attack;
    public bool cancel_counter;
    public bool guts;
    /// <summary>
    /// One entry per slot, four in all. Clear zeroes the entries in place and keeps the arrays.
    /// </summary>
    public int[] damage_to_sp_gauge_fix = new int[4];
    public bool[] damage_to_sp_gauge_per = new bool[4];

    /// <summary>
    /// Resets every field to 0, 0f or false. The two arrays keep their length and instance, so
    /// references held elsewhere see the cleared values.
    /// </summary>
    public void Clear()
    {
        atk_fix = 0;
        atk_per = 0;
        dmg_fix = 0;
        dmg_per = 0;
        critical_prob = 0;
        sp_gauge_fix = 0;
        heal_fix = 0;
        heal_per = 0;
        damage_block_per = 0;
        damage_reflect_per = 0;
        ealry_answer_bonus = 0f;
        def_ignore = false;
        more_attack = false;
        cancel_counter = false;
        guts = false;
        for (int i = 0; i < damage_to_sp_gauge_fix.Length; i++)
        {
            damage_to_sp_gauge_fix[i] = 0;
        }
        for (int i = 0; i < damage_to_sp_gauge_per.Length; i++)
        {
            damage_to_sp_gauge_per[i] = false;
        }
    }
}

/// <summary>
/// メンバーのSPパラメータ上昇値
/// </summary>
public class MemberSpParamUpData
{
    /// <summary>
    /// Both values are reset to zero by either clear method.
    /// </summary>
    public int damage_block;
    public int damage_reflection;

    public void Clear()
    {
        damage_block = 0;
        damage_reflection = 0;
    }

    /// <summary>
    /// Clears the same two fields as Clear, so the two calls currently have the same effect.
    /// </summary>
    public void ClearTakeDamage()
    {
        damage_block = 0;
        damage_reflection = 0;
    }
}
