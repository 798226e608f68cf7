/// <summary>
/// How a rewarded video ended.
/// </summary>
public enum RewardVideoResult
{
	FINISH_REWARD_ADS,
	JUST_CLOSE
}
