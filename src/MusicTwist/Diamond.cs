namespace MusicTwist
{
	/// <summary>
	/// The user's diamonds, and the price of a paid continue (doubles after each one, reset per round).
	/// </summary>
	public static class Diamond
	{
		public const int DIAMOND_NEED_CONTINUE_BASE = 10;

		static int diamondNeedContinue = DIAMOND_NEED_CONTINUE_BASE;

		public static void init()
		{
			Utils.Log("Diamond", "diamonds: " + User.main.diamonds);
		}

		public static void updateUserDiamond(int delta)
		{
			User.main.diamonds = User.main.diamonds + delta;
		}

		public static void logEventCurrencyIncome(string source, int amount)
		{
			RubyAnalytics.logEventActionValue("currency_income", "source", source, "amount", amount);
		}

		public static int getDiamondNeedContinue()
		{
			return diamondNeedContinue;
		}

		public static void increaseDiamondNeedContinue()
		{
			diamondNeedContinue *= 2;
		}

		public static void resetDiamondNeedContinue()
		{
			diamondNeedContinue = DIAMOND_NEED_CONTINUE_BASE;
		}
	}
}
