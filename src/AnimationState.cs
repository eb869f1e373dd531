/// <summary>
/// BirdUpgradeForm's animation step after an upgrade: the level, then the ability damage, then the
/// skill icon.
/// </summary>
enum AnimationState
{
	None,
	OnLevelPlay,
	OnAbilityDamagePlay,
	OnSkillIconPlay
}
